/*
 * Asks whether a phone number belongs to a loyalty member; the CRM id is optional.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class CheckIsGuestLoyaltyMemberRequest
    {
        public string Phone { get; set; } = null!;
        public string? CrmId { get; set; }
    }
}
