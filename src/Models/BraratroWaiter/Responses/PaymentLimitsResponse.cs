/*
 * Holds the bonus sum and the deposit sum that bound a payment.
 */
namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses
{
    public sealed class PaymentLimitsResponse
    {
        public decimal BonusSum { get; set; }

        public decimal DepositSum { get; set; }
    }
}
