/*
 * Request body that pairs a checkin value with the waiter's PIN.
 */
namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter.Requests
{
    public sealed class CheckinRequest
    {
        public string Value { get; set; } = null!;
        public string WaiterPin { get; set; } = null!;
    }
}
