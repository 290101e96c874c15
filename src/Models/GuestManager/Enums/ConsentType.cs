/*
 * Lists consent kinds. PersonalDataProcessing is 0, so an unset value reads as that consent.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Enums
{
    public enum ConsentType
    {
        PersonalDataProcessing = 0,

        MarketingCommunications = 1,

        LoyaltyProgramRules = 2,
    }
}
