/*
 * A thin wrapper over the static plugin context. Each member forwards its arguments to the
 * context's operations, notifications or service provider, or to its Shutdown, and returns the
 * result unchanged, so callers can depend on IPluginContextService instead of the static API. The
 * class keeps no state of its own beyond three static references taken from the context.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.FenviLix.Core.Services
{
    public sealed class PluginContextService : IPluginContextService
    {
        /// <summary>
        /// Static readonly fields are set once, when the type is first used, so all instances share
        /// the context objects read at that moment.
        /// </summary>
        private static readonly IOperationService   Operations    = PluginContext.Operations;
        private static readonly INotificationService Notifications = PluginContext.Notifications;
        private static readonly IServiceProvider     Services      = PluginContext.Services;

        /// <summary>
        /// The returned IDisposable comes straight from the operations service, and the caller is
        /// responsible for holding it.
        /// </summary>
        public IDisposable AddButtonToOrderEditScreen(
            string caption,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback,
            string? iconGeometry = null) =>
                Operations.AddButtonToOrderEditScreen(caption, callback, iconGeometry);

        /// <summary>
        /// Both tuple parts pass back unchanged: the action id and the handle named deregister in
        /// the signature.
        /// </summary>
        public (Guid actionId, IDisposable deregister)
            AddButtonToPaymentScreen(string caption,
                                     bool isChecked,
                                     bool isEnabled,
                                     Action<(IOrder order, IOperationService operationService, IViewManager viewManager, (Guid actionId, string caption, bool isChecked, string iconGeometry) context)>
                                         callback,
                                     string? iconGeometry = null)
            => Operations.AddButtonToPaymentScreen(caption, isChecked, isEnabled, callback, iconGeometry);

        public void ChangeClientPhones(
            List<PhoneDto> phones,
            IClient client,
            ICredentials credentials) =>
                Operations.ChangeClientPhones(phones, client, credentials);

        public IEditSession CreateEditSession() =>
            Operations.CreateEditSession();

        public void DeleteOrder(IOrder order, ICredentials credentials) =>
            Operations.DeleteOrder(order, credentials);

        /// <summary>
        /// The Obsolete mark gives each call site a warning; the body still forwards unchanged.
        /// </summary>
        [Obsolete("Obsolete")]
        public void ExecuteContinuousOperation(Action<IOperationService> continuousOperation) =>
            Operations.ExecuteContinuousOperation(continuousOperation);

        /// <summary>
        /// PaymentService caches the first entry of this list, so the list's order decides which
        /// payment type it uses.
        /// </summary>
        public IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey) =>
            Operations.GetActivePaymentTypes(paymentSystemKey);

        public IReadOnlyList<IProduct> GetAllProducts() =>
            Operations.GetAllProducts();

        public ICredentials GetDefaultCredentials() =>
            Operations.GetDefaultCredentials();

        public IClient GetClientById(Guid clientId) =>
            Operations.GetClientById(clientId);

        public IDeliveryOrder GetDeliveryOrderById(Guid deliveryOrderId) =>
            Operations.GetDeliveryOrderById(deliveryOrderId);

        public IRestaurant GetHostRestaurant() =>
            Operations.GetHostRestaurant();

        public IHostTerminalSettings GetHostTerminalSettings() =>
            Operations.GetHostTerminalSettings();

        /// <summary>
        /// Returns the captured operations instance itself, so callers can reach members this
        /// wrapper does not forward.
        /// </summary>
        public IOperationService GetOperationService() =>
            Operations;

        public IOrder GetOrderById(Guid orderId) =>
            Operations.GetOrderById(orderId);

        public IProduct GetProductById(Guid productId) =>
            Operations.GetProductById(productId);

        public IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale productScale) =>
            Operations.GetProductScaleSizes(productScale);

        /// <summary>
        /// Resolves through the context's service provider rather than anything registered on this
        /// class.
        /// </summary>
        public object GetService(Type serviceType) =>
            Services.GetService(serviceType);

        public Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts() =>
            Operations.GetStopListProductsRemainingAmounts();

        /// <summary>
        /// Unless the caller passes other values, returns without an order are disallowed and the
        /// fiscal group is the enum's default value.
        /// </summary>
        public IDisposable RegisterPaymentSystem(
            IPaymentProcessor paymentProcessor,
            bool canProcessPaymentReturnWithoutOrder = false,
            FiscalPaymentTypeGroup fiscalPaymentTypeGroup = default)
        =>
            Operations.RegisterPaymentSystem(paymentProcessor,
                                             canProcessPaymentReturnWithoutOrder,
                                             fiscalPaymentTypeGroup);

        /// <summary>
        /// Calls the static PluginContext rather than the operations service; PaymentService calls
        /// this after a failed payment type registration.
        /// </summary>
        public void Shutdown(string? reason = null)
        {
            PluginContext.Shutdown(reason);
        }

        public void AddErrorMessage(string message, string sender, TimeSpan? timeout = null)
        {
            Operations.AddErrorMessage(message, sender, timeout);
        }

        /// <summary>
        /// Edits made on a session from CreateEditSession apply only when the session is passed
        /// here, as PaymentService does after each add or delete.
        /// </summary>
        public ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            return Operations.SubmitChanges(editSession, credentials);
        }

        /// <summary>
        /// The handler receives an id and may return null, since its result type is nullable. The
        /// subscription handle from the notification is returned unchanged.
        /// </summary>
        public IDisposable SubscribeBillChequePrinting(Func<Guid, BillCheque?> handler)
        {
            return Notifications.BillChequePrinting.Subscribe(handler);
        }

        public IDisposable SubscribeCashChequePrinting(Func<Guid, CashCheque?> handler)
        {
            return Notifications.CashChequePrinting.Subscribe(handler);
        }

        /// <summary>
        /// Unlike the cheque subscriptions, which take a function, this one takes a full observer.
        /// </summary>
        public IDisposable SubscribeOrderChangedEvent(IObserver<EntityChangedEventArgs<IOrder>> observer)
        {
            return Notifications.OrderChanged.Subscribe(observer);
        }

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback)
        {
            Operations.TryEditCurrentOrder(callback);
        }

        /// <summary>
        /// The Try lookups are declared nullable, unlike GetClientById and GetOrderById, so callers
        /// must check for null.
        /// </summary>
        public IClient? TryGetClientById(Guid clientId)
        {
            return Operations.TryGetClientById(clientId);
        }

        public IOrder? TryGetOrderById(Guid orderId)
        {
            return Operations.TryGetOrderById(orderId);
        }

        public string? TryGetOrderExternalDataByKey(IOrder order, string key)
        {
            return Operations.TryGetOrderExternalDataByKey(order, key);
        }
    }
}
