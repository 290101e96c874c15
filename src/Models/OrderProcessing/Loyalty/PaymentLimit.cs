/*
 * A payment range given by its smallest and largest allowed sums.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class PaymentLimit
    {
        public decimal MinSum { get; set; }
        public decimal MaxSum { get; set; }
    }
}
