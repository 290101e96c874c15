/*
 * Flags saying whether guest confirmation is required and which ways of finding a guest are on:
 * phone with or without SMS, dynamic or static codes.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestAuthService.Responses
{
    public sealed class GetGuestVerificationSettingsResponse
    {
        public bool RequireGuestConfirmation { get; set; }
        public bool ByPhoneNumberWithSmsVerification { get; set; }
        public bool ByPhoneNumberWithoutVerification { get; set; }
        public bool ByDynamicCodes { get; set; }
        public bool ByStaticCodes { get; set; }
    }
}
