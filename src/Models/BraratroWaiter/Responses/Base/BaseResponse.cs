/*
 * Base for waiter responses, carrying an optional message meant for the waiter.
 */
namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses.Base
{
    public class BaseResponse
    {
        public string? WaiterMessage { get; set; }
    }
}
