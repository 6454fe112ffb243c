using System;
using System.Security.Cryptography;
using System.Text;

namespace Dalrero
{
    public class Encrypter
    {
        /// <summary>
        /// The password hash the service stores: an HMAC-SHA256 of the text keyed with sKey, as
        /// Base64. The same text and key always give the same hash; another key gives another.
        /// </summary>
        public string Encrypt(string sText, string sKey)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(sKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sText)));
            }
        }
    }
}
