/*
 * A single refill amount, held as a decimal sum.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class Refill
    {
        public decimal Sum { get; set; }
    }
}
