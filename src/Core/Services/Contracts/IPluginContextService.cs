/*
 * Declares one facade over the Resto.Front.Api host that the plugin's services call for products,
 * orders, clients, restaurant settings, screen buttons, payment-system registration, error
 * messages and cheque-printing hooks. Registrations and subscriptions return an IDisposable, which
 * the caller keeps and owns. The edit session that CreateEditSession returns is the one passed,
 * together with credentials, to SubmitChanges.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.FenviLix.Core.Services.Contracts
{
    public interface IPluginContextService
    {
        IReadOnlyList<IProduct> GetAllProducts();

        IHostTerminalSettings GetHostTerminalSettings();

        IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey);

        IOrder TryGetOrderById(Guid orderId);

        IClient TryGetClientById(Guid clientId);

        (Guid actionId, IDisposable deregister) AddButtonToPaymentScreen(string caption, bool isChecked, bool isEnabled, Action<(IOrder order, IOperationService operationService, IViewManager viewManager, (Guid actionId, string caption, bool isChecked, string iconGeometry) context)> callback, string iconGeometry = null);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder = false, FiscalPaymentTypeGroup fiscalPaymentTypeGroup = default(FiscalPaymentTypeGroup));

        void ExecuteContinuousOperation(Action<IOperationService> continuousOperation);

        ICredentials GetDefaultCredentials();

        string TryGetOrderExternalDataByKey(IOrder order, string key);

        IDisposable AddButtonToOrderEditScreen(string caption, Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback, string iconGeometry = null);

        void DeleteOrder(IOrder order, ICredentials credentials);

        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback);

        IDeliveryOrder GetDeliveryOrderById(Guid deliveryOrderId);

        /// <summary>
        /// Creates the session that SubmitChanges takes. Create it before building the edits that
        /// belong to one submission.
        /// </summary>
        IEditSession CreateEditSession();

        IRestaurant GetHostRestaurant();

        ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials);

        IOperationService GetOperationService();

        /// <summary>
        /// Each entry is keyed by product and size and gives that pair's remaining stop-list amount
        /// as a decimal.
        /// </summary>
        Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts();

        IProduct GetProductById(Guid productId);

        IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale productScale);

        void Shutdown(string reason = null);

        /// <summary>
        /// The timeout is optional and defaults to null, so leaving it out passes no explicit
        /// display time.
        /// </summary>
        void AddErrorMessage(string message, string sender, TimeSpan? timeout = default);

        IOrder GetOrderById(Guid orderId);

        IDisposable SubscribeOrderChangedEvent(IObserver<EntityChangedEventArgs<IOrder>> observer);

        object GetService(Type serviceType);

        void ChangeClientPhones(List<PhoneDto> phones, IClient client, ICredentials credentials);

        IClient GetClientById(Guid clientId);

        /// <summary>
        /// The handler receives a Guid and returns the BillCheque for it. The returned IDisposable
        /// holds the subscription.
        /// </summary>
        IDisposable SubscribeBillChequePrinting(Func<Guid, BillCheque> handler);

        /// <summary>
        /// Has the same shape as the bill-cheque hook, but returns a CashCheque for each Guid.
        /// </summary>
        IDisposable SubscribeCashChequePrinting(Func<Guid, CashCheque> handler);
    }
}
