/*
 * Generic server reply holding a success flag, error message, ID and code, which default to
 * failure, empty strings and zero.
 */
namespace Dalrero
{
    public class SuccessResponse
    {
        public bool IsSuccess { get; set; }
        public string sErrorMessage { get; set; }
        public int iID { get; set; }
        public string sCode { get; set; }

        public SuccessResponse()
        {
            this.IsSuccess = false;
            this.sErrorMessage = "";
            this.iID = 0;
            this.sCode = "";
        }
    }
}
