/*
 * Derives loyalty-screen button visibility from the guest-addition settings, the reward count and
 * whether the order has a guest. Everything is computed once in the constructor behind private
 * setters.
 */
namespace Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings
{
    public sealed class LoyaltyScreenSettings
    {
        public bool IsRewardButtonVisible { get; private set; } 
        public bool IsAddGuestButtonVisible { get; private set; }
        public bool IsDeleteGuestButtonVisible { get; private set; }
        public bool CanAddGuestByPhoneNumber { get; private set; }
        public int RewardsCount { get; private set; }
        public bool IsOrderHasGuest { get; private set; }

        public LoyaltyScreenSettings(
            OrderGuestAdditionSettings guestVerificationSettings,
            int rewardsCount,
            bool isOrderHasGuest)
        {
            RewardsCount = rewardsCount;
            IsOrderHasGuest = isOrderHasGuest;

            if (rewardsCount > 0)
                IsRewardButtonVisible = true;

            if (isOrderHasGuest)
                IsDeleteGuestButtonVisible = true;

            // When confirmation is not required, phone addition is allowed and the constructor
            // returns early, so IsAddGuestButtonVisible stays false whatever the code settings
            // say.
            if (!guestVerificationSettings.RequireGuestConfirmation)
            {
                CanAddGuestByPhoneNumber = true;
                return;
            }
            
            // Example: confirmation required, ByStaticCodes true and both phone flags false gives
            // a visible add-guest button with phone addition off.
            IsAddGuestButtonVisible = guestVerificationSettings.ByStaticCodes || guestVerificationSettings.ByDynamicCodes;
            CanAddGuestByPhoneNumber = guestVerificationSettings.ByPhoneNumberWithoutVerification || guestVerificationSettings.ByPhoneNumberWithSmsVerification;
        }
    }
}
