// The in-memory host behind the SDK stand-in: it installs itself as PluginContext and holds the host's state for
// tests and examples. The host's plain stand-in, not a rebuilt host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace FrontHostStandIn
{
    public sealed class StandInHost : IServiceProvider, IIntegrationService
    {
        public const string BonusPaymentSystemKey = "DhBonus";
        public const string BonusPaymentTypeName = "DH Bonus";

        private int _lastOrderNumber;
        private int _lastProductNumber;

        private StandInHost(string dataDirectory)
        {
            DataDirectory = Path.GetFullPath(dataDirectory);
            Directory.CreateDirectory(DataDirectory);
            Operations = new HostOperations(this);
            Reset();
        }

        public static StandInHost Current { get; private set; }

        public string DataDirectory { get; }
        public HostOperations Operations { get; }
        public HostNotifications Notifications { get; } = new HostNotifications();
        public HostViewManager ViewManager { get; } = new HostViewManager();
        public HostLog Log { get; } = new HostLog();
        public HostTerminal Terminal { get; } = new HostTerminal();

        public List<HostOrder> Orders { get; } = new List<HostOrder>();
        public List<HostProduct> Products { get; } = new List<HostProduct>();
        public List<HostProductScale> Scales { get; } = new List<HostProductScale>();
        public List<HostClient> Clients { get; } = new List<HostClient>();
        public List<HostDiscountType> DiscountTypes { get; } = new List<HostDiscountType>();
        public List<HostPaymentType> PaymentTypes { get; } = new List<HostPaymentType>();
        public Dictionary<ProductAndSize, decimal> StopList { get; } = new Dictionary<ProductAndSize, decimal>();
        public Dictionary<(Guid OrderId, string Key), string> OrderExternalData { get; } = new Dictionary<(Guid, string), string>();

        public HostRegistrations<HostButton> Buttons { get; } = new HostRegistrations<HostButton>();
        public HostRegistrations<IPaymentProcessor> PaymentProcessors { get; } = new HostRegistrations<IPaymentProcessor>();
        public List<(string Message, string Sender)> ErrorMessages { get; } = new List<(string, string)>();

        // The order open on the order-edit screen, passed by TryEditCurrentOrder; null for none.
        public IOrder CurrentOrder { get; set; }

        public bool ShutdownCalled { get; private set; }
        public string ShutdownReason { get; private set; }

        // Sets up the host once per process and fills PluginContext; later calls return the same host.
        // The data directory defaults to a new temp folder.
        public static StandInHost Install(string dataDirectory = null)
        {
            if (Current != null)
            {
                return Current;
            }

            var host = new StandInHost(dataDirectory ?? Path.Combine(Path.GetTempPath(), "FrontHostStandIn-" + Guid.NewGuid().ToString("N")));
            PluginContext.Operations = host.Operations;
            PluginContext.Notifications = host.Notifications;
            PluginContext.Services = host;
            PluginContext.Log = host.Log;
            PluginContext.Integration = host;
            PluginContext.ShutdownHandler = host.OnShutdown;
            Current = host;
            return host;
        }

        // Empties the host's state in place (PluginContext keeps the same objects) and seeds it again:
        // the "DH Bonus" payment type, a main terminal and a restaurant CrmId.
        public void Reset()
        {
            Orders.Clear();
            Products.Clear();
            Scales.Clear();
            Clients.Clear();
            DiscountTypes.Clear();
            PaymentTypes.Clear();
            StopList.Clear();
            OrderExternalData.Clear();
            Buttons.Clear();
            PaymentProcessors.Clear();
            ErrorMessages.Clear();
            Notifications.Clear();
            ViewManager.Clear();
            Log.Clear();
            CurrentOrder = null;
            ShutdownCalled = false;
            ShutdownReason = null;
            _lastOrderNumber = 0;
            _lastProductNumber = 0;
            Terminal.IsMainTerminal = true;
            Terminal.CrmId = Guid.NewGuid();
            AddPaymentType(BonusPaymentTypeName, BonusPaymentSystemKey);
        }

        public string GetDataStorageDirectoryPath() => DataDirectory;

        public object GetService(Type serviceType) => serviceType == typeof(IViewManager) ? ViewManager : null;

        public HostProductScale AddScale(params string[] sizeNames)
        {
            var scale = new HostProductScale();
            scale.Sizes.AddRange(sizeNames.Select((name, i) => new HostProductSize { Name = name, KitchenName = name, MenuIndex = i }));
            Scales.Add(scale);
            return scale;
        }

        // The product number defaults to a running number.
        public HostProduct AddProduct(string name, decimal price, string number = null, HostProductCategory category = null, HostProductScale scale = null)
        {
            var product = new HostProduct
            {
                Name = name,
                Price = price,
                Number = number ?? (++_lastProductNumber).ToString(),
                Category = category,
                Scale = scale,
                MenuIndex = Products.Count
            };
            Products.Add(product);
            return product;
        }

        public HostClient AddClient(string name, string mainPhone, Guid? id = null)
        {
            var client = new HostClient { Id = id ?? Guid.NewGuid(), Name = name };
            client.Phones.Add(new HostClientPhone(mainPhone, true));
            Clients.Add(client);
            return client;
        }

        public HostDiscountType AddDiscountType(string name, Guid? id = null)
        {
            var discountType = new HostDiscountType { Id = id ?? Guid.NewGuid(), Name = name };
            DiscountTypes.Add(discountType);
            return discountType;
        }

        public HostPaymentType AddPaymentType(string name, string paymentSystemKey, bool isActive = true)
        {
            var paymentType = new HostPaymentType { Name = name, PaymentSystemKey = paymentSystemKey, IsActive = isActive };
            PaymentTypes.Add(paymentType);
            return paymentType;
        }

        public HostOrder AddOrder(OrderStatus status = OrderStatus.New)
        {
            return Add(new HostOrder { Status = status });
        }

        public HostDeliveryOrder AddDeliveryOrder(DeliveryStatus deliveryStatus = DeliveryStatus.New, HostClient client = null)
        {
            return Add(new HostDeliveryOrder { DeliveryStatus = deliveryStatus, Client = client });
        }

        public HostOrder FindOrder(Guid orderId) => Orders.FirstOrDefault(o => o.Id == orderId);

        public void SetOrderExternalData(IOrder order, string key, string value)
        {
            OrderExternalData[(order.Id, key)] = value;
        }

        public void RaiseOrderChanged(IOrder order) => Notifications.OrderChanged.Raise(order);

        // What the subscribed handlers add to the cheque of the order (their non-null answers).
        public List<BillCheque> PrintBillCheque(Guid orderId) => Notifications.BillChequePrinting.Print(orderId);

        public List<CashCheque> PrintCashCheque(Guid orderId) => Notifications.CashChequePrinting.Print(orderId);

        public void PressOrderEditButton(string caption, IOrder order) => FindButton(caption, false).Press(order);

        public void PressPaymentButton(string caption, IOrder order) => FindButton(caption, true).Press(order);

        // The stored order for an edit; refused while the order is edited elsewhere.
        internal HostOrder EditableOrder(IOrder order)
        {
            if (order == null)
            {
                throw new ArgumentNullException(nameof(order));
            }

            var hostOrder = FindOrder(order.Id) ?? throw new InvalidOperationException($"Order {order.Id} not found.");
            if (hostOrder.EditedElsewhere)
            {
                throw new EntityAlreadyInUseException($"Order {order.Id} is being edited on another terminal.");
            }

            return hostOrder;
        }

        private T Add<T>(T order) where T : HostOrder
        {
            order.Number = ++_lastOrderNumber;
            Orders.Add(order);
            return order;
        }

        private HostButton FindButton(string caption, bool onPaymentScreen) =>
            Buttons.FirstOrDefault(b => b.Caption == caption && b.OnPaymentScreen == onPaymentScreen)
                ?? throw new InvalidOperationException($"No button \"{caption}\" on the {(onPaymentScreen ? "payment" : "order-edit")} screen.");

        private void OnShutdown(string reason)
        {
            ShutdownCalled = true;
            ShutdownReason = reason;
            Console.WriteLine($"[HOST] Plug-in shutdown requested. {reason}");
        }
    }

    // A list whose items are added by the plug-in and removed by disposing the returned handle.
    public class HostRegistrations<T> : List<T>
    {
        public IDisposable Subscribe(T item)
        {
            Add(item);
            return new HostHandle(() => Remove(item));
        }
    }

    public sealed class HostHandle : IDisposable
    {
        private Action _onDispose;

        public HostHandle(Action onDispose)
        {
            _onDispose = onDispose;
        }

        public void Dispose()
        {
            _onDispose?.Invoke();
            _onDispose = null;
        }
    }

    // A button the plug-in put on the order-edit or payment screen; Press runs its callback for an order.
    public sealed class HostButton
    {
        private readonly Action<IOrder> _callback;

        public HostButton(Guid id, string caption, bool onPaymentScreen, string iconGeometry, Action<IOrder> callback)
        {
            Id = id;
            Caption = caption;
            OnPaymentScreen = onPaymentScreen;
            IconGeometry = iconGeometry;
            _callback = callback;
        }

        public Guid Id { get; }
        public string Caption { get; }
        public bool OnPaymentScreen { get; }
        public string IconGeometry { get; }

        public void Press(IOrder order) => _callback(order);
    }
}
