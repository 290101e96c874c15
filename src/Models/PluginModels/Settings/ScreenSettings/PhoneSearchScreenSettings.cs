/*
 * Bundles what the phone-search screen needs: the service, both window managers, and flags for
 * which guest-addition methods are offered. The constructor fixes all of these from the
 * guest-addition settings and the notification channel status.
 */
using Resto.Front.Api.FenviLix.Core;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings
{
    public sealed class PhoneSearchScreenSettings
    {
        public IPridaRoService Engine { get; private set; }
        public bool IsVkEnabled { get; private set; }
        public bool CanAddGuestByPhoneNumber { get; private set; }
        public bool CanAddGuestBySmsCode { get; private set; }

        //Отображение поля имени и фамилии. Если хотя бы один из методов добавления гостя возможен, то скрываем
        public bool IsGuestInfoEnabled => !(CanAddGuestByPhoneNumber || CanAddGuestBySmsCode);
        public Views.ViewManagers.WindowManager PluginWindowManager { get; private set; }
        public IViewManager ViewManager { get; private set; }
        
        public PhoneSearchScreenSettings(
            IPridaRoService engine,
            Views.ViewManagers.WindowManager windowManager,
            IViewManager viewManager,
            NotificationChannelsInfo notificationChannels,
            OrderGuestAdditionSettings guestVerificationSettings)
        {
            Engine = engine;
            PluginWindowManager = windowManager;
            ViewManager = viewManager;

            // Without required confirmation, only plain phone addition is offered, which also
            // makes IsGuestInfoEnabled false, and notificationChannels is not read.
            if (!guestVerificationSettings.RequireGuestConfirmation)
            {
                CanAddGuestBySmsCode = false;
                IsVkEnabled = false;
                CanAddGuestByPhoneNumber = true;
                return;
            }

            CanAddGuestBySmsCode = guestVerificationSettings.ByPhoneNumberWithSmsVerification;
            CanAddGuestByPhoneNumber = guestVerificationSettings.ByPhoneNumberWithoutVerification;
            
            // VK is enabled only when the channel name exists in the status map, its status is
            // true and SMS verification is allowed; a missing key counts as disabled.
            IsVkEnabled = notificationChannels.NotificationChannelsStatus.TryGetValue(Constants.VkCommunicationChannelName, out var status)
                          && status
                          && CanAddGuestBySmsCode;
        }
    }
}
