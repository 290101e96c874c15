/*
 * Request body carrying only the waiter's PIN for an uncheckin.
 */
namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter.Requests
{
    public sealed class UncheckinRequest
    {
        public string WaiterPin { get; set; } = null!;
    }
}
