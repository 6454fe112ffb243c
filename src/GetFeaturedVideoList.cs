/*
 * Request payload giving a sort order and a code, both of which default to empty strings.
 */
namespace Dalrero
{
    public class GetFeaturedVideoList
    {
        public string sSortBy { get; set; }
        public string sCode { get; set; }

        public GetFeaturedVideoList()
        {
            this.sSortBy = "";
            this.sCode = "";
        }
    }
}
