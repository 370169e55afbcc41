/*
 * Purchase outcome holding a payment id, a receipt, a product id, a long purchase time and an
 * integer state code.
 */
using System.Runtime.CompilerServices;

namespace Xamarin.DataModel
{
    public class NativePurchaseResult
    {
        public string PaymentId { get; set; }
        public string Receipt { get; set; }
        public string ProductID { get; set; }
        public long PurchaseTime { get; set; }
        public int PurchaseState { get; set; }
    }
}
