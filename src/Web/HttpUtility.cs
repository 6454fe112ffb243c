using System;
using System.Collections.Generic;

namespace Dalrero.Web
{
    public static class HttpUtility
    {
        /// <summary>
        /// The names and unescaped values of a query such as "?v=abc&amp;t=1" (a leading "?" is
        /// optional). A name given twice keeps its last value.
        /// </summary>
        public static Dictionary<string, string> ParseQueryString(string sQuery)
        {
            var values = new Dictionary<string, string>();
            foreach (string sPair in sQuery.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] parts = sPair.Split('=', 2);
                values[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
            }
            return values;
        }

        private static string Unescape(string sText)
        {
            return Uri.UnescapeDataString(sText.Replace('+', ' '));
        }
    }
}
