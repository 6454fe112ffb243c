/*
 * Carries the outcome of a connection attempt, made up of a success flag, a server date and time,
 * and a code string.
 */
using System;

namespace Dalrero
{
    public class ConnectionResult
    {
        public bool IsSuccess { get; set; }
        public DateTime ServerDateTime { get; set; }
        public string sCode { get; set; }

        /// <summary>
        /// Defaults to failure, the local clock time and an empty code, so a result that is never
        /// filled in reads as unsuccessful.
        /// </summary>
        public ConnectionResult()
        {
            this.IsSuccess = false;
            this.ServerDateTime = DateTime.Now;
            this.sCode = "";
        }
        public ConnectionResult(bool vIsSuccess, DateTime vServerDateTime, string vsCode)
        {
            this.IsSuccess = vIsSuccess;
            this.ServerDateTime = vServerDateTime;
            this.sCode = vsCode;
            
        }
    }
}
