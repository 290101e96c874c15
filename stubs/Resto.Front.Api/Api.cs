// Stand-in for the host SDK's services (Resto.Front.Api and its Attributes, Exceptions, Editors, UI namespaces),
// written from the plug-in's calls; not the real SDK. The in-memory host behind it is in namespace FrontHostStandIn.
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
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    // The host sets these before the plug-in is created (FrontHostStandIn.StandInHost.Install).
    public static class PluginContext
    {
        /// <summary>
        /// Shutdown calls this handler only when one is installed, so with none set the call does
        /// nothing here, whereas the SDK's Shutdown asks the host to stop the plug-in.
        /// </summary>
        internal static Action<string> ShutdownHandler;

        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static IServiceProvider Services { get; internal set; }
        public static ILog Log { get; internal set; }
        public static IIntegrationService Integration { get; internal set; }

        public static void Shutdown(string reason = null)
        {
            ShutdownHandler?.Invoke(reason);
        }
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IIntegrationService
    {
        string GetDataStorageDirectoryPath();
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        IDisposable AddButtonToOrderEditScreen(
            string caption,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback,
            string iconGeometry);

        (Guid, IDisposable) AddButtonToPaymentScreen(
            string caption,
            bool isChecked,
            bool isEnabled,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> callback,
            string iconGeometry);

        IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder, FiscalPaymentTypeGroup fiscalPaymentTypeGroup);
        void AddErrorMessage(string message, string sender, TimeSpan? timeout);

        [Obsolete("Obsolete")]
        void ExecuteContinuousOperation(Action<IOperationService> operation);

        void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback);
        ICredentials GetDefaultCredentials();
        IEditSession CreateEditSession();
        ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials);

        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IDeliveryOrder GetDeliveryOrderById(Guid orderId);
        string TryGetOrderExternalDataByKey(IOrder order, string key);
        void DeleteOrder(IOrder order, ICredentials credentials);

        IClient GetClientById(Guid clientId);
        IClient TryGetClientById(Guid clientId);
        IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials);
        void ChangeClientPhones(List<PhoneDto> phones, IClient client, ICredentials credentials);
        bool AddClientToOrder(IOrder order, IClient client, ICredentials credentials);
        bool RemoveOrderClient(IOrder order, IClient client, ICredentials credentials);

        IReadOnlyList<IProduct> GetAllProducts();
        IProduct GetProductById(Guid productId);
        IReadOnlyList<IProductSize> GetProductSizes();
        IProductSize GetProductSizeById(Guid productSizeId);
        IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale productScale);
        Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts();

        IDiscountType GetDiscountTypeById(Guid discountTypeId);
        IDiscountType TryGetDiscountTypeById(Guid discountTypeId);
        IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey);

        IRestaurant GetHostRestaurant();
        ITerminal GetHostTerminal();
        IHostTerminalSettings GetHostTerminalSettings();
    }

    public interface INotificationService
    {
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IChequePrintingNotification<BillCheque> BillChequePrinting { get; }
        IChequePrintingNotification<CashCheque> CashChequePrinting { get; }
    }

    // The handler gets the id of the order whose cheque is printed and returns what to add to it, or null.
    public interface IChequePrintingNotification<T>
    {
        IDisposable Subscribe(Func<Guid, T> handler);
    }

    public interface IPaymentProcessor
    {
        string PaymentSystemKey { get; }
        string PaymentSystemName { get; }

        bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context);

        void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context);

        void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context);

        void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager);

        void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);

        bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context);
    }
}

namespace Resto.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        /// <summary>
        /// This stub drops the module id, whereas the SDK's attribute carries it so the host can
        /// check the plug-in's licence.
        /// </summary>
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message, bool canRetry)
            : base(message)
        {
        }
    }

    // Thrown by the host when the order is being edited elsewhere.
    public class EntityAlreadyInUseException : Exception
    {
        public EntityAlreadyInUseException(string message)
            : base(message)
        {
        }
    }
}

namespace Resto.Front.Api.Editors
{
    // Edits are collected here and applied to the orders by IOperationService.SubmitChanges.
    public interface IEditSession
    {
        void AddOrderProductItem(Guid itemId, decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize size);
        void DeleteOrderItem(IOrder order, IOrderRootItem item);

        void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order);
        void ChangeSelectiveDiscount(IEnumerable<(Guid orderItemId, decimal sum)> itemSums, IOrder order, IDiscountType discountType);
        void ChangeSelectiveDiscount(IOrder order, IDiscountType discountType, IEnumerable<IOrderProductItem> items,
            IEnumerable<IOrderModifierItem> modifiers, IEnumerable<IOrderCompoundItemComponent> components);
        void DeleteDiscount(IDiscountItem discount, IOrder order);

        void AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order, object context);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order);
    }

    public interface ISubmittedEntities
    {
    }
}

namespace Resto.Front.Api.Editors.Stubs
{
    // Placeholder: the plug-in imports this namespace but uses nothing from it.
    public static class EditorStubsPlaceholder
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    // Placeholder: the plug-in imports this namespace but uses nothing from it.
    public static class ApiExtensionsPlaceholder
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        void ShowErrorPopup(string message);
        void ShowOkPopup(string title, string message);
        void ShowClosePopup(string title, string message);
        IInputDialogResult ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings);
        string ShowKeyboard(string title, string initialText, bool multiline, int maxLength);
    }

    public interface IReceiptPrinter
    {
    }
}
