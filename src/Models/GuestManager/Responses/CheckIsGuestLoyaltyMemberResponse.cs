/*
 * Single flag telling whether the guest is a loyalty member.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Responses
{
    public sealed class CheckIsGuestLoyaltyMemberResponse
    {
        public bool IsLoyaltyMember { get; set; }
    }
}
