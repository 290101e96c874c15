/*
 * Hosts the loyalty plugin inside the front terminal. The constructor fills a service collection,
 * builds the container and resolves services. It adds loyalty buttons to the payment and
 * order-edit screens and registers a payment system. Once the payment type is confirmed, it
 * subscribes to order changes and cheque printing and starts the web server, metric publisher,
 * internet monitor and order cache sync. Button clicks and order notifications all go through
 * ProcessWithLockAsync, which runs one action per order id at a time and is waited on
 * synchronously through SyncRunnerHelper. A static main-terminal flag decides whether delivery
 * orders are handled, and a shared cancellation source stops the background tasks in Dispose.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Owin.Hosting;
using Owin;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.FenviLix.Core;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Core.Processors;
using Resto.Front.Api.FenviLix.Core.Services;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Metrics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.HostedService;
using Resto.Front.Api.FenviLix.HostedService.Controllers;
using Resto.Front.Api.FenviLix.Infrastructure;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Infrastructure.Options;
using Resto.Front.Api.FenviLix.Models.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings;
using Resto.Front.Api.FenviLix.Properties;
using Resto.Front.Api.FenviLix.Views;
using Resto.Front.Api.FenviLix.Views.ViewManagers;
using Resto.Front.Api.UI;
using System.Reactive.Disposables;
using System.Reflection;
using System.Linq;

#endregion

namespace Resto.Front.Api.FenviLix
{
    /// <summary>
    /// Plugin entry point; as an order observer it receives every order change after the
    /// constructor subscribes it.
    /// </summary>
    [PluginLicenseModuleId(21078818)]
    public sealed class FenviLix : IFrontPlugin, IObserver<EntityChangedEventArgs<IOrder>>
    {
        /// <summary>
        /// Path geometry handed to the payment-screen button as its icon; it is not parsed anywhere
        /// in this class.
        /// </summary>
        private const string LoyaltyIconGeometry =
            "M50 88 C25 65, 2 45, 2 30 C2 16, 13 5, 27 5 C37 5, 45 10, 50 18 C55 10, 63 5, 73 5 C87 5, 98 16, 98 30 C98 45, 75 65, 50 88 Z";

        /// <summary>
        /// Static, so every instance in the process shares it; it stays false until
        /// SetIsCurrentTerminalMain runs, and while false delivery orders are skipped in OnNext and
        /// refused on the payment button.
        /// </summary>
        private static bool s_IsMainTerminalInGroup;

        private readonly IChequeService _chequeService;
        /// <summary>
        /// One token shared by the web server wait, the metric publisher and the internet monitor;
        /// cancelling it in Dispose ends all three.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        /// <summary>
        /// Semaphores are created on demand with a count of one, so at most one locked action runs
        /// for a given order id at a time.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, SemaphoreSlim> _orderLocks = new();
        /// <summary>
        /// Resolving this runs the license factory, which calls the server and throws when no
        /// license is found, so initialization cannot finish without a license.
        /// </summary>
        private readonly LicenseType _licenseType;

        private readonly IPluginLogger _logger;
        private readonly IPluginContextService _pluginContextService;
        private readonly IPaymentService _paymentService;
        private readonly IPridaRoService _pridaRoService;
        /// <summary>
        /// RegisterServices and AddMetrics fill this collection; it must be complete before
        /// BuildServiceProvider, because later additions are not seen by the built provider.
        /// </summary>
        internal readonly IServiceCollection _pluginServices;
        /// <summary>
        /// Holds the payment-system and button registrations so Dispose can undo them together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions;
        private readonly WindowManager _windowManager;
        /// <summary>
        /// The task fields keep handles to the background loops started by StartBackgroundServices;
        /// they are assigned only when the constructor reaches that step.
        /// </summary>
        private Task _internetMonitorTask;

        private Task _metricPublisherTask;
        private OrderCacheSyncService _orderCacheSyncService;
        private Task _serverTask;
        /// <summary>
        /// Set inside the server task once WebApp.Start succeeds; it stays null if startup throws,
        /// so the finally block's disposal is skipped.
        /// </summary>
        private IDisposable _webApp;

        public FenviLix()
        {
            PluginContext.Log.Info("Starting PridaRo plugin...");

            // The collection is created before the try block so that the internal field is always
            // set, even if registration fails.
            _pluginServices = new ServiceCollection();

            try
            {
                // Only registers; factories such as CrmId, LicenseType and PrintSettings run
                // later, when something first resolves them.
                RegisterServices();

                var provider = _pluginServices.BuildServiceProvider();

                // The first GetRequiredService calls trigger the blocking HTTP factories; any
                // exception thrown there lands in the catch below and shuts the plugin down.
                _licenseType = provider.GetRequiredService<LicenseType>();
                _pridaRoService = provider.GetRequiredService<IPridaRoService>();
                _logger = provider.GetRequiredService<IPluginLogger>();
                _windowManager = provider.GetRequiredService<WindowManager>();
                _pluginContextService = provider.GetRequiredService<IPluginContextService>();
                _chequeService = provider.GetRequiredService<IChequeService>();

                // The metric store is initialized synchronously here, before the metric publisher
                // is started at the end of the constructor.
                provider.GetRequiredService<IMetricStore>().InitializeMetricStoreAsync().GetAwaiter().GetResult();

                // The same processor instance is given to the payment service and registered as a
                // payment system, so both see the same object.
                var paymentProcessor = new PridaRoPaymentProcessor(_pridaRoService, _logger);

                _paymentService = provider.GetRequiredService<IPaymentService>();
                _paymentService.SetPaymentProcessor(paymentProcessor);

                // Only the subscription from the returned pair is kept, so it can be disposed with
                // the other registrations.
                var (loyaltyPaymentButtonInfoId, loyaltyPaymentButtonInfoSubscription) =
                    _pluginContextService.AddButtonToPaymentScreen(
                        "Лояльность",
                        false,
                        true,
                        PaymentButtonHandler,
                        LoyaltyIconGeometry
                    );

                // Registered with the default FiscalPaymentTypeGroup value and the second argument
                // set to false.
                var registerPaymentSystemSubscription = _pluginContextService.RegisterPaymentSystem(
                    paymentProcessor,
                    false,
                    default(FiscalPaymentTypeGroup)
                );

                var loyaltyOrderEditScreenButtonSubscription =
                    _pluginContextService.AddButtonToOrderEditScreen("Лояльность", OrderEditScreenButtonHandler);

                _subscriptions = new CompositeDisposable
                {
                    registerPaymentSystemSubscription,
                    loyaltyOrderEditScreenButtonSubscription,
                    loyaltyPaymentButtonInfoSubscription,
                };

                // If the payment type cannot be registered, the constructor returns early. Buttons
                // stay in place, but no order events, printing hooks or background services are
                // set up, and the main-terminal flag stays false.
                var isPaymentTypeRegistered = _paymentService.EnsurePaymentTypeRegisteredAsync().GetAwaiter().GetResult();
                if (!isPaymentTypeRegistered)
                    return;

                // Must run before subscribing to order changes, because OnNext reads the flag on
                // the first notification.
                SetIsCurrentTerminalMain();

                _pluginContextService.SubscribeOrderChangedEvent(this);
                SubscribePrintingEvents();
                // Runs last, so background services start only after every earlier step has
                // succeeded.
                StartBackgroundServices(provider);
            }
            catch (Exception ex)
            {
                // Logs the exception type and message, then asks the host to shut the plugin down.
                PluginContext.Log.Error($"Plugin initialization failed. {ex.GetType().Name}: {ex.Message}", ex);
                PluginContext.Shutdown();
            }
        }

        /// <summary>
        /// Maps configured receipt types to printing hooks. Precheque or delivery invoice
        /// subscribes bill-cheque printing; fiscal cheque or payment receipt subscribes cash-cheque
        /// printing. A null or empty set subscribes nothing.
        /// </summary>
        private void SubscribePrintingEvents()
        {
            if (_chequeService.ReceiptTypes.IsNullOrEmpty())
                return;
            
            if (_chequeService.ReceiptTypes.Contains(ReceiptType.Precheque) ||
                _chequeService.ReceiptTypes.Contains(ReceiptType.DeliveryInvoice))
                _pluginContextService.SubscribeBillChequePrinting(_chequeService.BillChequePrinting);
            
            if (_chequeService.ReceiptTypes.Contains(ReceiptType.FiscalCheque) ||
                _chequeService.ReceiptTypes.Contains(ReceiptType.PaymentReceipt))
                _pluginContextService.SubscribeCashChequePrinting(_chequeService.CashChequePrinting);
        }

        private void StartBraratroWaiterServer(ServiceProvider provider)
        {
            // Runs on a pool thread; the task stays alive until the token is cancelled, so the web
            // host lives as long as the plugin.
            _serverTask = Task.Run(async () =>
            {
                try
                {
                    // The host address comes from settings, and each Startup gets the root
                    // provider so that controllers can be resolved from it.
                    _webApp = WebApp.Start(Settings.Default.BraratroWaiterHost, builder =>
                    {
                        var startup = new Startup(provider);
                        startup.Configuration(builder);
                    });
                    _logger.LogInformation($"Web server started on {Settings.Default.BraratroWaiterHost}");
                    // Waits forever on purpose; cancellation in Dispose throws
                    // OperationCanceledException, which is swallowed, and then the finally block
                    // stops the web app.
                    await Task.Delay(Timeout.Infinite, _cts.Token);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Start or runtime failures are only logged, so the rest of the plugin keeps
                    // running without the web server.
                    _logger.LogError($"Server failed: {ex.Message}");
                }
                finally
                {
                    _webApp?.Dispose();
                    _logger.LogInformation("Web server stopped.");
                }
            });
        }

        private void StartMetricPublisher(ServiceProvider provider)
        {
            // The publisher runs until the shared token is cancelled; only its task is kept.
            var metricPublisher = provider.GetRequiredService<MetricPublisher>();
            _metricPublisherTask = metricPublisher.StartAsync(_cts.Token);
        }

        /// <summary>
        /// Everything is a singleton except the header and authorization handlers and the
        /// controller. Lambda factories run lazily on first resolution, and several of them block
        /// on HTTP calls.
        /// </summary>
        private void RegisterServices()
        {
            _pluginServices.AddSingleton<IPluginContextService, PluginContextService>();
            _pluginServices.AddTransient<CustomHeaderHandler>();
            _pluginServices.AddSingleton<IPridaRoHttpClient, PridaRoHttpClient>();
            _pluginServices.AddSingleton<IStorage, Core.Storage>();
            _pluginServices.AddSingleton<WindowManager>();
            _pluginServices.AddSingleton<IOrderService, OrderService>();
            _pluginServices.AddSingleton<IRewardService, RewardService>();
            _pluginServices.AddSingleton<IDiscountService, DiscountService>();
            _pluginServices.AddSingleton<IPluginLogger, PluginLogger>();
            _pluginServices.AddSingleton<IPaymentService, PaymentService>();
            _pluginServices.AddSingleton<IOperationPolicyProvider, OperationPolicyProvider>();
            _pluginServices.AddSingleton<IChequeService, ChequeService>();
            _pluginServices.AddSingleton<OrderCacheSyncService>();

            // In the test environment the CrmId comes from settings; otherwise it comes from the
            // host restaurant. Either way, a null value throws, so every service that depends on
            // CrmId fails to resolve.
            _pluginServices.AddSingleton(_ =>
            {
                string crmId;
                if (!Settings.Default.TestEnvironment)
                    crmId = PluginContext.Operations.GetHostRestaurant().CrmId?.ToString();
                else
                    crmId = Settings.Default.TestingCrmId;
                
                if (crmId == null)
                    throw new Exception("Couldn't get CrmId of the restaurant!");

                return new CrmId(crmId);
            });

            // Blocks on the license request; TypeNone throws PridaRoLicenseNotFoundException
            // instead of returning a value.
            _pluginServices.AddSingleton(sp =>
            {
                var client = sp.GetRequiredService<IPridaRoHttpClient>();
                var response = client.GetOrganizationLicenseTypeAsync().GetAwaiter().GetResult();
                if (response.LicenseType == LicenseType.TypeNone)
                    throw new PridaRoLicenseNotFoundException();

                return new LicenseType(response.LicenseType);
            });

            // Keys products by Id. ToDictionary throws if two products share an Id, and an empty
            // menu throws explicitly.
            _pluginServices.AddSingleton(_ =>
            {
                var braratroProducts = PluginContext.Operations.GetAllProducts()
                    .ToDictionary(product => product.Id, product => product);

                if (braratroProducts.IsNullOrEmpty())
                    throw new Exception("Couldn't get menu.");

                return new MenuInfo(braratroProducts);
            });

            // Blocks on a server call keyed by the restaurant CrmId and keeps only the channel
            // status from the response.
            _pluginServices.AddSingleton(sp =>
            {
                var client = sp.GetRequiredService<IPridaRoHttpClient>();
                var crmId = sp.GetRequiredService<CrmId>();
                var response = client.GetNotificationChannelsStatusAsync(new Models.NotificationManager.Requests.GetNotificationChannelsStatusRequest()
                {
                    CrmId = crmId.Value
                })
                    .GetAwaiter()
                    .GetResult();

                return new NotificationChannelsInfo
                {
                    NotificationChannelsStatus = response.NotificationChannelsStatus
                };
            });
            
            // The settings collections are cast to strings, and the second-based values become
            // TimeSpans; for example, a MaxPingIntervalSec of 60 gives a one-minute MaxInterval.
            _pluginServices.AddSingleton(_ => new OnlineConnectionMonitorSettings
            {
                ControlDnsList = Settings.Default.ControlDnsSet.Cast<string>().ToList(),
                ControlUrlList = Settings.Default.ControlUrlSet.Cast<string>().ToList(),
                DecreaseStep = Settings.Default.DecreaseStepInterval,
                DefaultInterval = TimeSpan.FromSeconds(Settings.Default.DefaultInternetPingIntervalSec),
                IncreaseStep = Settings.Default.IncreaseStepInterval,
                MaxInterval = TimeSpan.FromSeconds(Settings.Default.MaxPingIntervalSec),
                MinInterval = TimeSpan.FromSeconds(Settings.Default.MinPingIntervalSec),
                OfflineStepThreshold = Settings.Default.OfflineStepThreshold,
                OnlineStepThreshold = Settings.Default.OnlineStepThreshold,
            });
            
            // A response without ReceiptRegistration gives PrintSettings.Empty; otherwise it
            // carries the receipt types, call-to-action text and QR link.
            _pluginServices.AddSingleton(sp =>
            {
                var client = sp.GetRequiredService<IPridaRoHttpClient>();
                var crmId = sp.GetRequiredService<CrmId>();

                var response = client.GetPrintSettingsAsync().GetAwaiter()
                    .GetResult();

                return response.ReceiptRegistration == null
                    ? PrintSettings.Empty
                    : new PrintSettings(response.ReceiptRegistration.ReceiptTypes,
                        response.ReceiptRegistration.CallToActionText,
                        response.ReceiptRegistration.QrLink);
            });

            _pluginServices.AddSingleton<IPridaRoService, PridaRoService>();
            _pluginServices.AddSingleton<BraratroWaiterIntergationHandler>();

            // Named client whose requests go through CustomHeaderHandler only, without the
            // terminal token.
            _pluginServices.AddHttpClient(Constants.EnrichedHeadersHttpClient)
                .AddHttpMessageHandler<CustomHeaderHandler>();

            // Business calls carry the terminal's Bearer token. The header handler is the outer
            // one, so the resend after a 401 does not add the headers twice.
            _pluginServices.AddSingleton(_ =>
                new TerminalId(PluginContext.Operations.GetHostTerminal().Id.ToString()));
            // Credentials are kept in a JSON file inside the plugin's data storage directory.
            _pluginServices.AddSingleton<ITerminalCredentialStore>(sp => new TerminalCredentialStore(
                System.IO.Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), "TerminalCredentials.json"),
                sp.GetRequiredService<IPluginLogger>()));
            _pluginServices.AddSingleton<ITerminalCredentialsProvider, TerminalCredentialsProvider>();
            _pluginServices.AddSingleton<ITokenProvider, TokenProvider>();
            _pluginServices.AddTransient<TerminalAuthorizationHandler>();
            _pluginServices.AddHttpClient(Constants.TerminalAuthorizedHttpClient)
                .AddHttpMessageHandler<CustomHeaderHandler>()
                .AddHttpMessageHandler<TerminalAuthorizationHandler>();

            // Network checks use a short five-second timeout so that an offline probe fails fast.
            _pluginServices.AddHttpClient(Constants.CheckNetworkHttpClient)
                .ConfigureHttpClient(httpClient => { httpClient.Timeout = TimeSpan.FromSeconds(5); });

            _pluginServices.AddScoped<BraratroWaiterController>();

            // The instance-name provider is registered here, but AddMetrics also builds its own
            // copy because the container does not exist yet at that point.
            _pluginServices.AddSingleton<IInstanceNameProvider, DefaultInstanceNameProvider>();
            _pluginServices.AddSingleton<IOnlineConnectionMonitor, OnlineConnectionMonitor>();
            _pluginServices.AddSingleton<IMetricProvider, MetricProvider>();
            _pluginServices.AddSingleton<IMetricStore, MetricStore>();
            _pluginServices.AddSingleton<MetricPublisher>();

            // Must run before the provider is built in the constructor, since metrics are
            // discovered and added to the same collection.
            AddMetrics();
        }

        private void AddMetrics()
        {
            // Scans the assembly that defines IMetric. If some types fail to load, the loadable
            // ones from the exception are kept and the null entries are dropped.
            var assembly = typeof(IMetric).Assembly;
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(type => type != null).ToArray();
            }

            // Business metrics are always registered.
            var businessMetricTypes = types
                .Where(type => IsMetricType(type, typeof(IBusinessMetric)));

            RegisterMetric(businessMetricTypes);

            // A new provider is created directly because the container is not built yet.
            // Performance-counter metrics are added only when it returns a non-blank instance
            // name.
            var defaultInstanceNameProvider = new DefaultInstanceNameProvider();
            if (!string.IsNullOrWhiteSpace(defaultInstanceNameProvider.GetInstanceName()))
            {
                var performanceCounterMetricTypes = types
                    .Where(type => IsMetricType(type, typeof(IPerformanceCounterMetric)));

                RegisterMetric(performanceCounterMetricTypes);
            }
        }

        /// <summary>
        /// Where WPF is missing (Mono) the views and the types that hold them cannot load; none of
        /// them is a metric.
        /// </summary>
        private static bool IsMetricType(Type type, Type metricType)
        {
            // Only concrete classes that implement the requested metric interface qualify.
            try
            {
                return metricType.IsAssignableFrom(type) && !type.IsInterface && !type.IsAbstract;
            }
            catch (TypeLoadException)
            {
                // A type whose checks cannot load is treated as not being a metric, so the scan
                // keeps going.
                return false;
            }
        }

        /// <summary>
        /// Each metric type is registered once as its own singleton, and then as an IMetric that
        /// forwards to that same instance, so resolving all IMetric services gives the concrete
        /// singletons.
        /// </summary>
        private void RegisterMetric(IEnumerable<Type> metricTypes)
        {
            foreach (var metricType in metricTypes)
            {
                _pluginServices.TryAddSingleton(metricType);
                _pluginServices.AddSingleton(typeof(IMetric),
                    sp => (IMetric)sp.GetRequiredService(metricType));
            }
        }

        /// <summary>
        /// Each starter reads from the same root provider; the first three return at once and leave
        /// work running on the token, and the sync service is started on its own.
        /// </summary>
        private void StartBackgroundServices(ServiceProvider provider)
        {
            StartBraratroWaiterServer(provider);
            StartMetricPublisher(provider);
            StartInternetMonitor(provider);
            StartOrderCacheSyncService(provider);
        }

        private void StartInternetMonitor(ServiceProvider provider)
        {
            var onlineConnectionMonitor = provider.GetRequiredService<IOnlineConnectionMonitor>();
            _internetMonitorTask = onlineConnectionMonitor.StartAsync(_cts.Token);
        }

        /// <summary>
        /// The sync service is not tied to the token; Dispose disposes it directly.
        /// </summary>
        private void StartOrderCacheSyncService(ServiceProvider provider) {
            _orderCacheSyncService = provider.GetRequiredService<OrderCacheSyncService>();
            _orderCacheSyncService.Start();
        }

        /// <summary>
        /// Guest presence is read before the lock is taken, and the menu then runs under the
        /// per-order lock while the calling thread waits.
        /// </summary>
        private void OrderEditScreenButtonHandler((IOrder order, IOperationService op, IViewManager viewManager) ctx)
        {
            var isGuestAlreadyAdded = _pridaRoService.OrderHasGuest(ctx.order.Id);

            SyncRunnerHelper.RunSync(() => ProcessWithLockAsync(ctx.order.Id,
                () => HandleMainMenuActionAsync(ctx.viewManager, ctx.order, ctx.op, isGuestAlreadyAdded)));
        }

        /// <summary>
        /// Loads verification settings, then shows the main menu. AddGuest and phone search produce
        /// a guest that is offered for binding. AddRewards and DeleteGuest finish inside the
        /// switch. Any other failure is shown as an error popup and logged.
        /// </summary>
        private async Task HandleMainMenuActionAsync
        (
            IViewManager viewManager,
            IOrder order,
            IOperationService operationService,
            bool isGuestAlreadyAdded
        )
        {
            _logger.LogInformation($"Start handling main menu action for order [{order.Id}]...");

            // Both lists stay null unless a guest is already on the order, and they are passed as
            // they are to the rewards window.
            var rewards = default(List<MarketingCampaignRewardInfo>);
            var selectedRewards = default(List<PluginRewardInfo>);
            
            var rewardsCount = 0;
            try
            {
                var loyaltySettings = await _pridaRoService.GetGuestVerificationSettingsAsync();

                if (isGuestAlreadyAdded)
                {
                    rewards = _pridaRoService.GetGuestRewards(order.Id);
                    selectedRewards = _pridaRoService.GetSelectedRewards(order.Id);
                    
                    // Total across campaigns; for example, campaigns with 2 and 3 possible rewards
                    // give a count of 5 for the menu.
                    rewardsCount = rewards.Sum(g => g.PossibleRewardsCount);
                }

                var loyaltyScreenSettings =
                    new LoyaltyScreenSettings(loyaltySettings, rewardsCount, isGuestAlreadyAdded);
                var actionResult = _windowManager.LoadMainMenuWindow(loyaltyScreenSettings);

                GuestInfo guestInfo = default;
                switch (actionResult)
                {
                    case ActionResult.None:
                    case ActionResult.Cancel:
                        return;

                    case ActionResult.AddGuest:
                        _logger.LogInformation("Handling AddGuest action...");

                        // A null code means the scan was cancelled, so nothing is shown.
                        var guestCode = _windowManager.ScanGuestCode(viewManager);

                        if (guestCode == null)
                            return;

                        guestInfo = await _pridaRoService.FindGuestByCodeAsync(guestCode);
                        break;

                    case ActionResult.SearchGuestByPhone4LastDigits:
                        _logger.LogInformation("Handling SearchGuestByPhone4LastDigits action...");

                        var notificationChannelsInfo = _pridaRoService.GetNotificationChannels();
                        var screenSettings = new PhoneSearchScreenSettings(_pridaRoService, _windowManager,
                            viewManager, notificationChannelsInfo, loyaltySettings);

                        var result = _windowManager.LoadPhoneSearchScreenWindow(screenSettings);

                        // Cancel ends the action; a direct phone match already carries the
                        // selected guest.
                        if (result.ActionResult == PhoneSearchResultAction.Cancel)
                            return;

                        if (result.ActionResult == PhoneSearchResultAction.AddGuestByPhoneNumber)
                        {
                            guestInfo = result.SelectedGuest;
                        }
                        else
                        {
                            // The SMS title is used for AddGuestBySmsCode, and the other title for
                            // every other result.
                            var title = result.ActionResult == PhoneSearchResultAction.AddGuestBySmsCode
                                ? "Для добавления гостя в заказ введите код из СМС"
                                : "Для добавления гостя в заказ введите код из ВК";

                            // Keeps asking until a code finds a guest. Each miss shows an error
                            // and asks again, and a null from the dialog ends the action.
                            while (guestInfo == null)
                            {
                                var code = _windowManager.ShowInputDigitsDialog(viewManager, title);
                                if (code == null)
                                    return;

                                guestInfo = await _pridaRoService.FindGuestByCodeAsync(code);

                                if (guestInfo == null)
                                    viewManager.ShowErrorPopup("Гость не найден, повторите попытку");
                            }
                        }

                        break;

                    case ActionResult.AddRewards:
                        _logger.LogInformation("Handling AddRewards action...");

                        try
                        {
                            // A success popup appears only when ApplyRewards returns true; false
                            // ends quietly.
                            if (ApplyOrderRewards(rewards, selectedRewards, order, operationService))
                                viewManager.ShowOkPopup("Лояльность", "Подарки были успешно применены к заказу");

                            return;
                        }
                        catch (Exception)
                        {
                            viewManager.ShowErrorPopup("При добавлении подарков возникла ошибка");
                            return;
                        }

                    case ActionResult.DeleteGuest:
                        _logger.LogInformation("Handling DeleteGuest action...");

                        var dialogResultDeleteGuest = _windowManager.ShowDialogWindow("Предупреждение",
                            "Вы действительно хотите удалить гостя из заказа?", "OK", "Отмена");

                        // The guest is removed only after the warning dialog is confirmed.
                        if (dialogResultDeleteGuest)
                            RemoveGuestFromOrder(order, operationService, viewManager);

                        return;

                    default:
                        return;
                }

                // Reached only from the guest-finding cases, when a scanned code matched no guest.
                if (guestInfo == null)
                {
                    viewManager.ShowErrorPopup("Гость не найден, повторите попытку");
                    return;
                }

                // Binding happens only if the confirmation window returns true.
                var shouldBindGuest = await _windowManager.ShowShouldBindGuestWindowAsync(guestInfo, viewManager);
                if (shouldBindGuest)
                    await TryBindGuestAsync(guestInfo, order, operationService, viewManager);
            }
            catch (Exception e)
            {
                viewManager.ShowErrorPopup($"При обработке лояльности возникла следующая ошибка: {e.Message}");
                _logger.LogError(e.Message, e);
            }
        }

        /// <summary>
        /// Upserts the order with the guest through the operation service, then reports the boolean
        /// result to the user.
        /// </summary>
        private async Task TryBindGuestAsync(GuestInfo guestInfo, IOrder order, IOperationService operationService,
            IViewManager viewManager)
        {
            _logger.LogInformation($"Try to bind guest [{guestInfo.GuestId}] to order [{order.Id}]...");
            
            var isGuestAdded = await _pridaRoService.UpsertOrderWithGuestAsync(order.Id, guestInfo, operationService);
            ShowBindResult(isGuestAdded, viewManager);
        }

        private void ShowBindResult(bool isGuestAdded, IViewManager viewManager)
        {
            if (isGuestAdded)
                viewManager.ShowOkPopup("Лояльность", "Гость был добавлен в заказ");
            else
                viewManager.ShowErrorPopup("Не удалось добавить гостя в заказ, повторите попытку");
        }

        /// <summary>
        /// The rewards window returns the rewards the user marked, and those are applied to the
        /// order; the return value is whatever ApplyRewards reports.
        /// </summary>
        private bool ApplyOrderRewards(List<MarketingCampaignRewardInfo> rewards,
            List<PluginRewardInfo> selectedRewards, IOrder order, IOperationService operationService)
        {
            var markedRewards = _windowManager.LoadRewardsWindow(rewards, selectedRewards);
            return _pridaRoService.ApplyRewards(order, operationService, markedRewards);
        }

        private void RemoveGuestFromOrder(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            // Blocks on the removal. It runs inside the already-locked menu action, so it does not
            // take the order lock again.
            var result = SyncRunnerHelper.RunSync(() => 
                _pridaRoService.RemoveGuestWithRewardsAsync(order, operationService));

            // Only a failed removal gets a popup; success is silent.
            if (!result)
                viewManager.ShowOkPopup("Ошибка", "Не удалось удалить гостя");
        }

        /// <summary>
        /// Delivery orders need the main terminal and run their whole flow under one lock. Other
        /// orders open the menu if they have no guest, then check again and offer bonuses only if a
        /// guest is now attached.
        /// </summary>
        private void PaymentButtonHandler(
            (IOrder order, IOperationService op, IViewManager viewManager, (Guid paymentSystemId, string paymentSystemKind, bool billExcludedFromRevenue, string paymentSystemName)) ctx)
        {
            try
            {
                _logger.LogInformation($"Start handling payment button action for order [{ctx.order.Id}]...");

                if (ctx.order is IDeliveryOrder deliveryOrder)
                {
                    // The message tells the cashier that loyalty is available only on the group's
                    // main terminal.
                    if (!s_IsMainTerminalInGroup)
                    {
                        ctx.viewManager.ShowOkPopup("Лояльность",
                            "Использование лояльности доступно только на главном терминале группы");
                        return;
                    }

                    SyncRunnerHelper.RunSync(() => ProcessWithLockAsync(ctx.order.Id,
                        () => ProcessDeliveryOrderPaymentAsync(deliveryOrder, ctx.op, ctx.viewManager)));
                }
                else
                {
                    var isGuestAlreadyAdded = _pridaRoService.OrderHasGuest(ctx.order.Id);
                    
                    if (!isGuestAlreadyAdded)
                    {
                        // The menu step and AddPaymentTypeAsync below each run under the
                        // per-order lock.
                        SyncRunnerHelper.RunSync(() => ProcessWithLockAsync(ctx.order.Id,
                            () => HandleMainMenuActionAsync(ctx.viewManager, ctx.order, ctx.op, isGuestAlreadyAdded)));
                    }

                    // Checked again because the menu step above may have just bound a guest.
                    if (_pridaRoService.OrderHasGuest(ctx.order.Id))
                        SyncRunnerHelper.RunSync(() => ProcessWithLockAsync(ctx.order.Id,
                            () => AddPaymentTypeAsync(ctx.order, ctx.op, ctx.viewManager)));
                }
            }
            catch (Exception e)
            {
                // Errors from either locked step land here as a popup and a log entry.
                ctx.viewManager.ShowErrorPopup($"При обработке лояльности возникла следующая ошибка: {e.Message}");
                _logger.LogError($"Failed to process payment button click: {e.Message}", e);
            }
        }

        /// <summary>
        /// Removes the registrations first, so no new button or payment callbacks arrive, then
        /// clears service data, disposes the sync service and cancels the background token.
        /// </summary>
        public void Dispose()
        {
            _subscriptions?.Dispose();
            _pridaRoService?.ClearData();
            _orderCacheSyncService?.Dispose();
            _cts?.Cancel();
            _cts?.Dispose();
        }

        /// <summary>
        /// The end of the order stream needs no action.
        /// </summary>
        public void OnCompleted() { }

        /// <summary>
        /// Stream errors are only logged through the host log.
        /// </summary>
        public void OnError(Exception error)
        {
            PluginContext.Log.Error(error.ToString());
        }

        /// <summary>
        /// Delivery orders are processed only on the main terminal; all other orders are processed
        /// on every terminal. In both cases the notifying thread waits for the per-order lock and
        /// the work.
        /// </summary>
        public void OnNext(EntityChangedEventArgs<IOrder> value)
        {
            var order = value.Entity;

            if (order is IDeliveryOrder deliveryOrder)
            {
                if (!s_IsMainTerminalInGroup)
                    return;

                SyncRunnerHelper.RunSync(() => ProcessWithLockAsync(order.Id,
                    () => _pridaRoService.ProcessDeliveryAsync(deliveryOrder)));
            }
            else
            {
                SyncRunnerHelper.RunSync(() => ProcessWithLockAsync(order.Id,
                    () => _pridaRoService.ProcessFrontOrderAsync(order)));
            }
        }

        /// <summary>
        /// Refuses if bonuses are already added. Otherwise it fetches the guest's balance, shows
        /// the bonus dialog and, if write-off is chosen, adds the payment type for the offered sum.
        /// </summary>
        private async Task AddPaymentTypeAsync(IOrder order, IOperationService operationService,
            IViewManager viewManager)
        {
            // The nullable result is read with Value, so a missing value throws instead of being
            // treated as false.
            if (_pridaRoService.IsPaymentTypeAdded(order.Id).Value)
            {
                viewManager.ShowClosePopup("Лояльность", "Бонусы уже добавлены в заказ");
                return;
            }

            var balanceInfo = await _pridaRoService.GetGuestBonusBalanceAsync(order.Id);
            
            BonusScreen dialogScreen = default;
            _logger.LogInformation("Try to show BonusScreen");
            // The window is created and shown on the WPF UI thread; Invoke waits until the modal
            // dialog closes, so its result is ready below.
            Application.Current.Dispatcher.Invoke(() =>
            {
                dialogScreen = new BonusScreen(balanceInfo);
                dialogScreen.ShowDialog();
            });

            // The sum text is parsed with decimal.Parse under the current culture; if write-off
            // was not chosen, no payment is added.
            if (dialogScreen is { WriteOffBonuses: true })
                _pridaRoService.AddPaymentType(order.Id, decimal.Parse(dialogScreen.AvailableWriteOffSum),
                    operationService);
        }

        private void SetIsCurrentTerminalMain()
        {
            // Read once at startup from the host terminal settings; a later change in settings is
            // not picked up.
            s_IsMainTerminalInGroup = _pluginContextService.GetHostTerminalSettings().IsMainTerminal;
        }

        /// <summary>
        /// SemaphoreSlim is not re-entrant, so code already inside the lock for an order must call
        /// inner steps directly; taking the same order's lock again would wait forever.
        /// </summary>
        private async Task ProcessWithLockAsync(Guid orderId, Func<Task> processAction)
        {
            // GetOrAdd may run the factory in more than one thread at once, but only one semaphore
            // is stored and returned for the id.
            var orderLock = _orderLocks.GetOrAdd(orderId, _ => new SemaphoreSlim(1, 1));

            await orderLock.WaitAsync();
            try
            {
                await processAction();
            }
            finally
            {
                // Released in finally, so a failing action does not leave the order locked.
                orderLock.Release();
            }
        }

        /// <summary>
        /// Runs entirely under the caller's lock. An unknown external state ends silently, external
        /// orders are refused with a popup, and the remaining orders follow the same
        /// guest-then-bonus steps as the payment button.
        /// </summary>
        private async Task ProcessDeliveryOrderPaymentAsync(IOrder order, IOperationService operationService, IViewManager viewManager)
        {
            var isOrderExternal = _pridaRoService.IsOrderExternal(order.Id);
            if (isOrderExternal == null)
                return;

            if (isOrderExternal == true)
            {
                viewManager.ShowClosePopup("Лояльность", "Недоступно редактирование бонусного баланса для заказов доставки");
                return;
            }

            var isOrderLoyalty = _pridaRoService.OrderHasGuest(order.Id);
            if (!isOrderLoyalty)
            {
                // The caller holds the per-order lock for the whole delivery path.
                await HandleMainMenuActionAsync(viewManager, order, operationService, isOrderLoyalty);
            }

            // Checked again after the menu, which may have bound a guest, before bonuses are
            // offered.
            if (_pridaRoService.OrderHasGuest(order.Id))
            {
                await AddPaymentTypeAsync(order, operationService, viewManager);
            }
        }
    }
}
