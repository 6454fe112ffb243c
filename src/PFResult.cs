/*
 * Holds a show flag and a code text, starting as false and empty.
 */
namespace Dalrero
{
    public class PFResult
    {
        public bool IsShow { get; set; }
        public string sCode { get; set; }

        public PFResult()
        {
            this.IsShow = false;
            this.sCode = "";
        }
    }
}
