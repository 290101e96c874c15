/*
 * A dialog that looks up guests through Settings.Engine, lists the matches in Guests and, for the
 * selected row, loads the full guest or sends an SMS or VK code. Every handler runs its back-end
 * call through TryRun. When that returns false, the handler stops and the window stays open. Only
 * a successful action sets Result and closes the window.
 */
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Models.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings;
using Resto.Front.Api.FenviLix.Views.Constants;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// Finds guests by the last 4 phone digits; adds the chosen one directly or sends them a code.
    /// Closing without a choice leaves Result at Cancel (0).
    /// </summary>
    public partial class PhoneSearchScreen : Window
    {
        public PhoneSearchScreen(PhoneSearchScreenSettings settings)
        {
            // DataContext is the window itself and is set before InitializeComponent, so the XAML
            // bindings resolve against these properties, Settings included, from the start.
            DataContext = this;
            Settings = settings;
            InitializeComponent();
        }

        public bool IsTopmost { get; set; } = true;

        public PhoneSearchScreenSettings Settings { get; }

        public string PhoneDigits { get; set; }

        public ObservableCollection<SimplifiedGuestInfo> Guests { get; } = new();

        public SimplifiedGuestInfo SelectedItem { get; set; }

        public PhoneSearchResultAction Result { get; private set; }

        public GuestInfo SelectedGuest { get; private set; }

        private void Search_Button_Click(object sender, RoutedEventArgs e)
        {
            // Null, or anything other than exactly four digit characters, is ignored with no
            // message. char.IsDigit also accepts non-ASCII decimal digits.
            if (PhoneDigits?.Length != 4 || !PhoneDigits.All(char.IsDigit))
                return;

            // The old list is cleared before the call, so a failed or empty search leaves the list
            // empty.
            Guests.Clear();
            List<SimplifiedGuestInfo> guests = null;
            // The lambda fills the captured guests. TryRun returns only after the call ends, so on
            // true the variable holds the reply. A null errorMessage makes failures show the
            // exception's own text.
            if (!TryRun(async () => guests = await Settings.Engine.GetGuestsByPhone4LastDigitsAsync(PhoneDigits), null))
                return;

            if (guests == null || guests.Count == 0)
            {
                ShowError(ScreenTexts.GuestNotFoundMessage);
                return;
            }

            foreach (var guest in guests)
                Guests.Add(guest);
        }

        private void Add_Guest_Button_Click(object sender, RoutedEventArgs e)
        {
            var guestId = SelectedItem?.Id;
            // With no selection nothing happens. The reply goes straight into SelectedGuest, so
            // after a failed call it keeps the value from the previous attempt.
            if (guestId == null || !TryRun(async () => SelectedGuest = await Settings.Engine.GetGuestInfoAsync(guestId.Value), null))
                return;

            // A null guest shows a not-found message, keeps the window open and leaves Result
            // unchanged.
            if (SelectedGuest == null)
            {
                ShowError(ScreenTexts.GuestNotFoundMessage);
                return;
            }

            Result = PhoneSearchResultAction.AddGuestByPhoneNumber;
            Close();
        }

        private void Send_Sms_Code_Button_Click(object sender, RoutedEventArgs e)
        {
            var guestId = SelectedItem?.Id;
            // Here the fixed SMS error text replaces the exception message. On success only the
            // sending is confirmed; no code is checked in this window.
            if (guestId == null || !TryRun(() => Settings.Engine.SendSmsCodeToGuestAsync(guestId.Value), ScreenTexts.SendSmsCodeExceptionMessage))
                return;

            Result = PhoneSearchResultAction.AddGuestBySmsCode;
            Close();
        }

        private void Send_Vk_Code_Button_Click(object sender, RoutedEventArgs e)
        {
            var guestId = SelectedItem?.Id;
            if (guestId == null || !TryRun(() => Settings.Engine.SendVkCodeToGuestAsync(guestId.Value), ScreenTexts.SendVkCodeExceptionMessage))
                return;

            // Unlike the SMS path, the VK path shows a confirmation message before setting Result
            // and closing.
            Settings.PluginWindowManager.ShowMessageWindow(ScreenTexts.SendVkHeader, ScreenTexts.SendVkMessage, ScreenTexts.CloseButtonText, MessageIcon.Accepted);
            Result = PhoneSearchResultAction.AddGuestByVkCode;
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs a back-end call on the UI thread without deadlocking it; on failure shows the
        /// timeout text, or errorMessage, or the exception's own message, and returns false.
        /// </summary>
        private bool TryRun(Func<Task> action, string errorMessage)
        {
            try
            {
                SyncRunnerHelper.RunSync(action);
                return true;
            }
            catch (OperationCanceledException)
            {
                ShowError(ScreenTexts.TimeoutExceptionMessage);
            }
            catch (Exception ex)
            {
                ShowError(errorMessage ?? $"{ScreenTexts.LoyaltyButtonHandlerErrorMessage} {ex.Message}");
            }

            return false;
        }

        private void ShowError(string message)
        {
            Settings.PluginWindowManager.ShowMessageWindow(ScreenTexts.ErrorMessageHeader, message, ScreenTexts.CloseButtonText, MessageIcon.Error);
        }
    }
}
