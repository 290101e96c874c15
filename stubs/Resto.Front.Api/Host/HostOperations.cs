// The stand-in host's IOperationService: reads and changes the in-memory state of StandInHost.
// The host's plain stand-in, not a rebuilt host.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Editors;
using Resto.Front.Api.UI;

namespace FrontHostStandIn
{
    public sealed class HostOperations : IOperationService
    {
        private static readonly ICredentials s_credentials = new HostCredentials();
        private readonly StandInHost _host;

        internal HostOperations(StandInHost host)
        {
            _host = host;
        }

        public IDisposable AddButtonToOrderEditScreen(
            string caption,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback,
            string iconGeometry)
        {
            return _host.Buttons.Subscribe(new HostButton(Guid.NewGuid(), caption, false, iconGeometry,
                order => callback((order, this, _host.ViewManager))));
        }

        /// <summary>
        /// isEnabled is ignored, so this button is never disabled here, unlike the real host, where
        /// a disabled payment-screen button cannot be pressed.
        /// </summary>
        public (Guid, IDisposable) AddButtonToPaymentScreen(
            string caption,
            bool isChecked,
            bool isEnabled,
            Action<(IOrder order, IOperationService operationService, IViewManager viewManager, (Guid buttonId, string caption, bool isChecked, string iconGeometry) state)> callback,
            string iconGeometry)
        {
            var id = Guid.NewGuid();
            var handle = _host.Buttons.Subscribe(new HostButton(id, caption, true, iconGeometry,
                order => callback((order, this, _host.ViewManager, (id, caption, isChecked, iconGeometry)))));
            return (id, handle);
        }

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessPaymentReturnWithoutOrder, FiscalPaymentTypeGroup fiscalPaymentTypeGroup)
        {
            return _host.PaymentProcessors.Subscribe(paymentProcessor ?? throw new ArgumentNullException(nameof(paymentProcessor)));
        }

        /// <summary>
        /// The message and sender are only added to the host's ErrorMessages list, and timeout is
        /// ignored, while the real host shows the message on screen and removes it once the timeout
        /// runs out.
        /// </summary>
        public void AddErrorMessage(string message, string sender, TimeSpan? timeout)
        {
            _host.ErrorMessages.Add((message, sender));
        }

        [Obsolete("Obsolete")]
        public void ExecuteContinuousOperation(Action<IOperationService> operation)
        {
            operation(this);
        }

        public void TryEditCurrentOrder(Action<(IOrder order, IOperationService operationService, IViewManager viewManager)> callback)
        {
            if (_host.CurrentOrder != null)
            {
                callback((_host.CurrentOrder, this, _host.ViewManager));
            }
        }

        public ICredentials GetDefaultCredentials() => s_credentials;

        public IEditSession CreateEditSession() => new HostEditSession(_host);

        public ISubmittedEntities SubmitChanges(IEditSession editSession, ICredentials credentials)
        {
            RequireCredentials(credentials);
            ((HostEditSession)editSession).Apply();
            // Returns an empty result with no entities in it, unlike the real host, whose result
            // gives the entities the session created or changed.
            return new HostSubmittedEntities();
        }

        public IOrder GetOrderById(Guid orderId) => _host.FindOrder(orderId) ?? throw NotFound("Order", orderId);

        public IOrder TryGetOrderById(Guid orderId) => _host.FindOrder(orderId);

        public IDeliveryOrder GetDeliveryOrderById(Guid orderId) =>
            _host.FindOrder(orderId) as HostDeliveryOrder ?? throw NotFound("Delivery order", orderId);

        public string TryGetOrderExternalDataByKey(IOrder order, string key) =>
            _host.OrderExternalData.TryGetValue((order.Id, key), out var value) ? value : null;

        public void DeleteOrder(IOrder order, ICredentials credentials)
        {
            RequireCredentials(credentials);
            _host.EditableOrder(order).Status = OrderStatus.Deleted;
        }

        public IClient GetClientById(Guid clientId) => TryGetClientById(clientId) ?? throw NotFound("Client", clientId);

        public IClient TryGetClientById(Guid clientId) => _host.Clients.FirstOrDefault(c => c.Id == clientId);

        public IClient CreateClient(Guid id, string name, List<PhoneDto> phones, string cardNumber, DateTime dateCreated, ICredentials credentials)
        {
            RequireCredentials(credentials);
            if (TryGetClientById(id) != null)
            {
                throw new InvalidOperationException($"Client {id} already exists.");
            }

            var client = new HostClient { Id = id, Name = name };
            client.Phones.AddRange(phones.Select(p => new HostClientPhone(p.PhoneValue, p.IsMain)));
            _host.Clients.Add(client);
            return client;
        }

        public void ChangeClientPhones(List<PhoneDto> phones, IClient client, ICredentials credentials)
        {
            RequireCredentials(credentials);
            var hostClient = (HostClient)GetClientById(client.Id);
            hostClient.Phones.Clear();
            hostClient.Phones.AddRange(phones.Select(p => new HostClientPhone(p.PhoneValue, p.IsMain)));
        }

        public bool AddClientToOrder(IOrder order, IClient client, ICredentials credentials)
        {
            RequireCredentials(credentials);
            var hostOrder = _host.EditableOrder(order);
            var clientId = GetClientById(client.Id).Id;
            if (!hostOrder.CustomerIds.Contains(clientId))
            {
                hostOrder.CustomerIds.Add(clientId);
            }

            return true;
        }

        public bool RemoveOrderClient(IOrder order, IClient client, ICredentials credentials)
        {
            RequireCredentials(credentials);
            return _host.EditableOrder(order).CustomerIds.Remove(client.Id);
        }

        public IReadOnlyList<IProduct> GetAllProducts() => _host.Products.ToArray();

        public IProduct GetProductById(Guid productId) =>
            _host.Products.FirstOrDefault(p => p.Id == productId) ?? throw NotFound("Product", productId);

        public IReadOnlyList<IProductSize> GetProductSizes() => _host.Scales.SelectMany(s => s.Sizes).ToArray();

        public IProductSize GetProductSizeById(Guid productSizeId) =>
            GetProductSizes().FirstOrDefault(s => s.Id == productSizeId) ?? throw NotFound("Product size", productSizeId);

        public IReadOnlyList<IProductSize> GetProductScaleSizes(IProductScale productScale) =>
            ((HostProductScale)productScale).Sizes.ToArray();

        public Dictionary<ProductAndSize, decimal> GetStopListProductsRemainingAmounts() =>
            new Dictionary<ProductAndSize, decimal>(_host.StopList);

        public IDiscountType GetDiscountTypeById(Guid discountTypeId) =>
            TryGetDiscountTypeById(discountTypeId) ?? throw NotFound("Discount type", discountTypeId);

        public IDiscountType TryGetDiscountTypeById(Guid discountTypeId) =>
            _host.DiscountTypes.FirstOrDefault(d => d.Id == discountTypeId);

        public IReadOnlyList<IPaymentType> GetActivePaymentTypes(string paymentSystemKey) =>
            _host.PaymentTypes.Where(t => t.IsActive && t.PaymentSystemKey == paymentSystemKey).ToArray();

        public IRestaurant GetHostRestaurant() => _host.Terminal;

        /// <summary>
        /// One HostTerminal object serves as restaurant, terminal and terminal settings, so these
        /// three getters return the same instance, unlike the real host, which returns separate
        /// entities.
        /// </summary>
        public ITerminal GetHostTerminal() => _host.Terminal;

        public IHostTerminalSettings GetHostTerminalSettings() => _host.Terminal;

        private static void RequireCredentials(ICredentials credentials)
        {
            if (credentials == null)
            {
                throw new ArgumentNullException(nameof(credentials));
            }
        }

        private static Exception NotFound(string what, Guid id) => new InvalidOperationException($"{what} {id} not found.");

        private sealed class HostCredentials : ICredentials
        {
        }

        private sealed class HostSubmittedEntities : ISubmittedEntities
        {
        }
    }
}
