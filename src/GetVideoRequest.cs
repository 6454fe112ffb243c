/*
 * Request payload with a string property iV that defaults to "0" and an empty code.
 */
namespace Dalrero
{
    public class GetVideoRequest
    {
    
        public string iV { get; set; }
        public string sCode { get; set; }
        public GetVideoRequest()
        {
            this.iV = "0";
            this.sCode = "";
        }
    }
}
