/*
 * Holds one credit order's user ID, order number, status code and payment link.
 */
namespace Dalrero
{
   public class CreditOrder
    {
        public int iUserID { get; set; }
        public string sOrderNumber { get; set; }
        public string sStatusCode { get; set; }
        public string sPayLink { get; set; }
    }
}
