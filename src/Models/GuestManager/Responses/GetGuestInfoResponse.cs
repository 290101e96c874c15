/*
 * Wraps the full GuestDto of one guest.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Responses
{
    public sealed class GetGuestInfoResponse
    {
        public GuestDto GuestInfo { get; set; } = null!;
    }
}
