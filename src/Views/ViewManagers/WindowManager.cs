/*
 * Shows the plugin's WPF screens as modal dialogs and returns what the user chose in each. Every
 * screen is built and shown through CreateWindowInUiThread on the WPF dispatcher. When the host
 * has no Application, the constructor starts that dispatcher on its own STA thread. Because
 * ShowDialog blocks until the window closes, each public method reads its result from a window
 * that is already closed and then drops it from the tracked list. That list acts as a stack of
 * open windows, which HideAllWindows and VisualizeAllWindows minimize or restore together, while
 * barcode and digit input go through the host's IViewManager instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Models.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.FenviLix.Views.ViewManagers
{
    public sealed class WindowManager
    {
        public WindowManager(
            IPridaRoService engine,
            IPluginContextService pluginContextService)
        {
            _engine = engine;
            _pluginContextService = pluginContextService;
            // Must run before any window is created, because CreateWindowInUiThread relies on
            // Application.Current being set.
            InitializeUiDispatcher();
        }

        public ActionResult LoadMainMenuWindow(LoyaltyScreenSettings loyaltyMenuSettings)
        {
            var loyaltyMenuScreen =
                CreateWindowInUiThread<LoyaltyMenuScreen>(() => new LoyaltyMenuScreen(loyaltyMenuSettings));

            // Runs only after the screen has closed, so the result is read from its final
            // properties.
            RemoveWindowFromListIfRequired(loyaltyMenuScreen);
            return loyaltyMenuScreen.ActionResult;
        }

        public List<PluginRewardInfo> LoadRewardsWindow(
            List<MarketingCampaignRewardInfo> marketingCampaignRewardInfos,
            List<PluginRewardInfo> selectedRewards = null)
        {
            var rewardScreen =
                CreateWindowInUiThread<RewardScreen>(() => new RewardScreen(marketingCampaignRewardInfos, selectedRewards));

            RemoveWindowFromListIfRequired(rewardScreen);
            // ToList returns a new list, so the caller does not share the screen's own collection.
            return rewardScreen.SelectedRewards.ToList();
        }

        public bool ShowDialogWindow(
            string headerText, string messageText, string okButtonText, string closeButtonText)
        {
            var dialogScreen =
                CreateWindowInUiThread(() => new DialogScreen(headerText, messageText, okButtonText, closeButtonText));

            RemoveWindowFromListIfRequired(dialogScreen);
            return dialogScreen.IsAccepted;
        }

        public void ShowMessageWindow(
            string headerText, string messageText, string buttonText = "Закрыть", MessageIcon icon = MessageIcon.None)
        {
            CreateWindowInUiThread(() => new MessageScreen(headerText, messageText, buttonText, icon));

            // Passing null still pops the last tracked entry, which is the message window that
            // just closed.
            RemoveWindowFromListIfRequired(null);
        }

        public PhoneSearchScreenResult LoadPhoneSearchScreenWindow(PhoneSearchScreenSettings phoneSearchScreenSettings)
        {
            var phoneSearchScreen = CreateWindowInUiThread<PhoneSearchScreen>(() => new PhoneSearchScreen(phoneSearchScreenSettings));

            RemoveWindowFromListIfRequired(phoneSearchScreen);
            return new PhoneSearchScreenResult
            {
                ActionResult = phoneSearchScreen.Result, SelectedGuest = phoneSearchScreen.SelectedGuest
            };
        }

        public string ScanGuestCode(IViewManager viewManager)
        {
            var result = viewManager.ShowExtendedInputDialog(
                "Добавить гостя в заказ",
                "Отсканируйте или введите вручную код из личного кабинета гостя",
                new ExtendedInputDialogSettings
                {
                    EnableBarcode = true,
                    TabTitleBarcode = "Введите номер с карты гостя"
                });

            // A null result returns null with no error popup; only an unexpected result type
            // triggers the popup below.
            if (result is null)
                return null;

            if (result is not BarcodeInputDialogResult barcodeResult)
            {
                viewManager.ShowErrorPopup("Не удалось получить код, повторите попытку");
                return null;
            }

            return barcodeResult.Barcode;
        }

        public void HideAllWindows()
        {
            foreach (var openedWindow in _openedWindows)
                openedWindow.WindowState = WindowState.Minimized;
        }

        public void VisualizeAllWindows()
        {
            foreach (var openedWindow in _openedWindows)
                openedWindow.WindowState = WindowState.Normal;
        }

        public async System.Threading.Tasks.Task<GuestInformationScreen> ShowGuestInfoWindowAsync(
            GuestInfo guestInfo,
            bool canAddGuest,
            IViewManager viewManager)
        {
            // Without consent no guest window is opened and nothing is added to the tracked list,
            // so callers receive null and must check for it.
            if (!guestInfo.IsPersonalDataConsentAccepted())
            {
                ShowMessageWindow(
                    "Невозможно добавить гостя в заказ", 
                    "Гость не дал согласие на обработку персональных данных",
                    "Отмена",
                    MessageIcon.Error);
                
                return null;
            }
                    
            var guestInformationScreen = CreateWindowInUiThread(() =>
                new GuestInformationScreen(guestInfo, canAddGuest, viewManager, this, _pluginContextService));

            // Runs after the window has closed and saves whatever comment it holds; the window
            // stays tracked until this await completes.
            await _engine.UpdateGuestCommentAsync(guestInfo, guestInformationScreen.GuestComment);

            RemoveWindowFromListIfRequired(guestInformationScreen);
            return guestInformationScreen;
        }

        public async System.Threading.Tasks.Task<bool> ShowShouldBindGuestWindowAsync(
            GuestInfo guestInfo,
            IViewManager viewManager)
        {
            var guestInformationScreen = await ShowGuestInfoWindowAsync(guestInfo, canAddGuest: true, viewManager);

            // ShowGuestInfoWindowAsync has already removed the window from the list.
            if (guestInformationScreen is null)
                return false;
            
            return guestInformationScreen.AddGuest;
        }

        public string ShowInputDigitsDialog(IViewManager viewManager, string title)
        {
            var result = viewManager.ShowExtendedInputDialog(
                title,
                null,
                new ExtendedInputDialogSettings
                {
                    EnableBarcode = false,
                    EnableCardSlider = false,
                    NumericInputMode = NumericInputMode.Digits
                });

            if (result is null)
                return null;

            // Digits mode is expected to yield a StringInputDialogResult, and any other type is
            // reported as a failure.
            if (result is not StringInputDialogResult inputResult)
            {
                viewManager.ShowErrorPopup("Не удалось получить код, повторите попытку");
                return null;
            }

            return inputResult.Result;
        }
        
        /// <summary>
        /// Dispatcher.Invoke runs synchronously, so this returns only after ShowDialog ends. The
        /// window is added to the list before it is shown, so Hide/Visualize calls made while it is
        /// open can reach it. Dialogs opened from inside a dialog append more windows, which gives
        /// last-in, first-out order.
        /// </summary>
        private TWindow CreateWindowInUiThread<TWindow>(Func<TWindow> windowFactory)
            where TWindow : Window
        {
            TWindow window = null;

            Application.Current.Dispatcher.Invoke(() =>
            {
                window = windowFactory();

                _openedWindows.AddLast(window);

                window.ShowDialog();
            });

            return window;
        }

        /// <summary>
        /// Removes the most recently added entry, which matches the LIFO order of nested modal
        /// dialogs; the argument is not consulted, and an empty list is left unchanged.
        /// </summary>
        private void RemoveWindowFromListIfRequired(Window window)
        {
            if (_openedWindows.Count == 0)
                return;
            
            _openedWindows.RemoveLast();
        }

        private static void InitializeUiDispatcher()
        {
            // Reuses the host's existing WPF application and dispatcher when one is present.
            if (Application.Current != null)
                return;

            using var uiThreadStartedSignal = new ManualResetEvent(initialState: false);

            var uiThread = new Thread(() =>
            {
                // OnExplicitShutdown keeps the dispatcher running after windows close, so a later
                // dialog still has a dispatcher to run on.
                var app = new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };

                StartupEventHandler startupHandler = null!;

                // Signals the waiting constructor once the dispatcher loop has started, then
                // unsubscribes so the handler runs only once.
                startupHandler = (_, _) =>
                {
                    uiThreadStartedSignal.Set();
                    app.Startup -= startupHandler;
                };

                app.Startup += startupHandler;
                app.Run();
            });

            // A background thread, so the plugin's own UI thread never keeps the process alive.
            uiThread.IsBackground = true;
            // WPF windows and the dispatcher require an STA thread.
            uiThread.SetApartmentState(ApartmentState.STA);
            uiThread.Start();

            // Blocks until Startup fires, so Application.Current is set when the constructor
            // returns; the event is disposed only after this wait ends.
            uiThreadStartedSignal.WaitOne();
        }

        private static void ShutdownUiDispatcher()
        {
            Application.Current.Dispatcher.BeginInvokeShutdown(System.Windows.Threading.DispatcherPriority.Normal);
        }

        private readonly IPridaRoService _engine;
        private readonly IPluginContextService _pluginContextService;
        /// <summary>
        /// Holds windows in the order they were shown, so the last node is the innermost open
        /// dialog.
        /// </summary>
        private readonly LinkedList<Window> _openedWindows = new();
    }
}
