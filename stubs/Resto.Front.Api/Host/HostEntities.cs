// Plain in-memory entities of the stand-in host (orders, items, products, clients, discount and payment types);
// the host's stand-in, not a rebuilt host.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;

namespace FrontHostStandIn
{
    public class HostOrder : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public OrderStatus Status { get; set; }
        public string OriginName { get; set; }
        public string ExternalNumber { get; set; }
        public IOrderType OrderType { get; set; } = HostOrderType.Common;
        public DateTime OpenTime { get; set; } = DateTime.Now;
        public DateTime? CloseTime { get; set; }
        public List<Guid> CustomerIds { get; } = new List<Guid>();
        public List<IOrderGuestItem> Guests { get; } = new List<IOrderGuestItem> { new HostGuest() };
        public List<IOrderRootItem> Items { get; } = new List<IOrderRootItem>();
        public List<IPaymentItem> Payments { get; } = new List<IPaymentItem>();
        public List<HostAppliedDiscount> AppliedDiscounts { get; } = new List<HostAppliedDiscount>();

        // When set, the host refuses edits of this order with EntityAlreadyInUseException.
        public bool EditedElsewhere { get; set; }

        // Cost of the items that are not deleted, modifiers included.
        public decimal FullSum => Items.Where(i => !i.Deleted).Sum(i => i is HostCompoundItem c ? c.TotalCost : ((HostOrderPart)i).TotalCost);

        public decimal ResultSum => Math.Max(0, FullSum - AppliedDiscounts.Sum(d => d.Total));

        IReadOnlyList<Guid> IOrder.CustomerIds => CustomerIds;
        IReadOnlyList<IOrderGuestItem> IOrder.Guests => Guests;
        IReadOnlyList<IOrderRootItem> IOrder.Items => Items;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        IReadOnlyList<IAppliedDiscountItem> IOrder.AppliedDiscounts => AppliedDiscounts;

        public HostProductItem AddProductItem(IProduct product, decimal amount = 1, IProductSize size = null, Guid? id = null)
        {
            var item = new HostProductItem(this, product, amount, size, id ?? Guid.NewGuid());
            Items.Add(item);
            return item;
        }

        public HostCompoundItem AddCompoundItem(IProduct primary, IProduct secondary = null, decimal amount = 1, IProductSize size = null)
        {
            var item = new HostCompoundItem(this, primary, secondary, amount, size);
            Items.Add(item);
            return item;
        }

        // The product item, compound component or modifier with this id, or null.
        public HostOrderPart FindPart(Guid id) =>
            Items.SelectMany(i => i is HostCompoundItem c ? c.Parts : ((HostOrderPart)i).Parts).FirstOrDefault(p => p.Id == id);

        public decimal DiscountOn(Guid itemId) =>
            AppliedDiscounts.Sum(d => d.DiscountSumByOrderItemId.TryGetValue(itemId, out var sum) ? sum : 0);
    }

    public class HostDeliveryOrder : HostOrder, IDeliveryOrder
    {
        public HostDeliveryOrder()
        {
            OrderType = HostOrderType.DeliveryByCourier;
        }

        public Guid DeliveryId { get; set; } = Guid.NewGuid();
        public IClient Client { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; } = DeliveryStatus.New;
        public DateTime CreateTime { get; set; } = DateTime.Now;
        public DateTime ExpectedDeliverTime { get; set; } = DateTime.Now.AddHours(1);
        public DateTime? PredictedDeliveryTime { get; set; }
        public DateTime? ActualDeliverTime { get; set; }
        public DateTime? DeliveryCloseTime { get; set; }
        public Guid? SourceId { get; set; }
        public IMarketingSource MarketingSource { get; set; }
        public IDeliveryAddress Address { get; set; }
    }

    // Something of an order that has a product, a cost and modifiers: a product item, a compound component, a modifier.
    public abstract class HostOrderPart
    {
        protected HostOrderPart(HostOrder order, IProduct product, decimal amount, decimal price)
        {
            Order = order;
            Product = product;
            Amount = amount;
            Price = price;
        }

        public HostOrder Order { get; }
        public Guid Id { get; set; } = Guid.NewGuid();
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal Cost => Price * Amount;
        public decimal? ResultSum => Cost - Order.DiscountOn(Id);
        public List<HostModifierItem> Modifiers { get; } = new List<HostModifierItem>();
        public decimal TotalCost => Cost + Modifiers.Sum(m => m.Cost);
        public IEnumerable<HostOrderPart> Parts => new[] { this }.Concat(Modifiers);

        public HostModifierItem AddModifier(IProduct product, decimal amount = 1)
        {
            var modifier = new HostModifierItem(Order, product, amount);
            Modifiers.Add(modifier);
            return modifier;
        }
    }

    public class HostProductItem : HostOrderPart, IOrderProductItem
    {
        public HostProductItem(HostOrder order, IProduct product, decimal amount, IProductSize size, Guid id)
            : base(order, product, amount, product.Price)
        {
            Id = id;
            Size = size;
        }

        public bool Deleted { get; set; }
        public OrderItemStatus Status { get; set; }
        public IProductSize Size { get; set; }
        public IOrderItemComment Comment { get; set; }
        public DateTime? PrintTime { get; set; }

        IReadOnlyList<IOrderModifierItem> IOrderProductItem.AssignedModifiers => Modifiers;
    }

    public class HostModifierItem : HostOrderPart, IOrderModifierItem
    {
        public HostModifierItem(HostOrder order, IProduct product, decimal amount)
            : base(order, product, amount, product.Price)
        {
        }
    }

    // A compound item (e.g. a pizza of two halves): each component costs its product's price divided by the number of components.
    public class HostCompoundItem : IOrderCompoundItem
    {
        private readonly HostOrder _order;

        public HostCompoundItem(HostOrder order, IProduct primary, IProduct secondary, decimal amount, IProductSize size)
        {
            _order = order;
            var count = secondary == null ? 1 : 2;
            PrimaryComponent = new HostCompoundComponent(order, primary, amount, primary.Price / count);
            SecondaryComponent = secondary == null ? null : new HostCompoundComponent(order, secondary, amount, secondary.Price / count);
            Amount = amount;
            Size = size;
        }

        public Guid Id { get; set; } = Guid.NewGuid();
        public bool Deleted { get; set; }
        public OrderItemStatus Status { get; set; }
        public HostCompoundComponent PrimaryComponent { get; }
        public HostCompoundComponent SecondaryComponent { get; }
        public IProductSize Size { get; set; }
        public decimal Amount { get; set; }
        public IOrderItemComment Comment { get; set; }
        public DateTime? PrintTime { get; set; }
        public List<HostModifierItem> CommonModifiers { get; } = new List<HostModifierItem>();

        public decimal TotalCost =>
            PrimaryComponent.TotalCost + (SecondaryComponent?.TotalCost ?? 0) + CommonModifiers.Sum(m => m.Cost);

        public IEnumerable<HostOrderPart> Parts =>
            PrimaryComponent.Parts.Concat(SecondaryComponent?.Parts ?? Enumerable.Empty<HostOrderPart>()).Concat(CommonModifiers);

        public HostModifierItem AddCommonModifier(IProduct product, decimal amount = 1)
        {
            var modifier = new HostModifierItem(_order, product, amount);
            CommonModifiers.Add(modifier);
            return modifier;
        }

        IOrderCompoundItemComponent IOrderCompoundItem.PrimaryComponent => PrimaryComponent;
        IOrderCompoundItemComponent IOrderCompoundItem.SecondaryComponent => SecondaryComponent;
        IReadOnlyList<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => CommonModifiers;
    }

    public class HostCompoundComponent : HostOrderPart, IOrderCompoundItemComponent
    {
        public HostCompoundComponent(HostOrder order, IProduct product, decimal amount, decimal price)
            : base(order, product, amount, price)
        {
        }

        IReadOnlyList<IOrderModifierItem> IOrderCompoundItemComponent.Modifiers => Modifiers;
    }

    public class HostComment : IOrderItemComment
    {
        public HostComment(string comment)
        {
            Comment = comment;
        }

        public string Comment { get; }
    }

    public class HostGuest : IOrderGuestItem
    {
    }

    public class HostOrderType : IOrderType
    {
        public static readonly HostOrderType Common = new HostOrderType(OrderServiceTypes.Common);
        public static readonly HostOrderType DeliveryByCourier = new HostOrderType(OrderServiceTypes.DeliveryByCourier);
        public static readonly HostOrderType DeliveryPickUp = new HostOrderType(OrderServiceTypes.DeliveryPickUp);

        public HostOrderType(OrderServiceTypes serviceType)
        {
            OrderServiceType = serviceType;
        }

        public Guid Id { get; } = Guid.NewGuid();
        public OrderServiceTypes OrderServiceType { get; }
    }

    // One entry per discount type. Sum is the flexible sum; once the per-item split is set, the total is its sum.
    public class HostAppliedDiscount : IAppliedDiscountItem, IDiscountItem
    {
        public HostAppliedDiscount(IDiscountType discountType, decimal sum)
        {
            DiscountType = discountType;
            Sum = sum;
        }

        public IDiscountType DiscountType { get; }
        public decimal Sum { get; set; }
        public Dictionary<Guid, decimal> DiscountSumByOrderItemId { get; } = new Dictionary<Guid, decimal>();
        public decimal Total => DiscountSumByOrderItemId.Count > 0 ? DiscountSumByOrderItemId.Values.Sum() : Sum;

        IDiscountItem IAppliedDiscountItem.Discount => this;
        IReadOnlyDictionary<Guid, decimal> IAppliedDiscountItem.DiscountSumByOrderItemId => DiscountSumByOrderItemId;
    }

    public class HostDiscountType : IDiscountType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class HostPaymentType : IPaymentType
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string PaymentSystemKey { get; set; }
        public bool IsActive { get; set; } = true;
    }

    public class HostPaymentItem : IPaymentItem
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public decimal Sum { get; set; }
        public IPaymentType Type { get; set; }
        public PaymentStatus Status { get; set; }
    }

    public class HostProduct : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Number { get; set; }
        public string MeasuringUnitName { get; set; } = "шт";
        public decimal Price { get; set; }
        public bool IsActive { get; set; } = true;
        public int MenuIndex { get; set; }
        public ProductType Type { get; set; }
        public OrderItemCourse DefaultCourse { get; set; }
        public IProductCategory Category { get; set; }
        public IProductScale Scale { get; set; }
    }

    public class HostProductCategory : IProductCategory
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
    }

    public class HostProductScale : IProductScale
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public List<HostProductSize> Sizes { get; } = new List<HostProductSize>();
    }

    public class HostProductSize : IProductSize
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public string KitchenName { get; set; }
        public int MenuIndex { get; set; }
    }

    public class HostClient : IClient
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Name { get; set; }
        public List<HostClientPhone> Phones { get; } = new List<HostClientPhone>();

        IReadOnlyList<IClientPhone> IClient.Phones => Phones;
    }

    public class HostClientPhone : IClientPhone
    {
        public HostClientPhone(string value, bool isMain)
        {
            Value = value;
            IsMain = isMain;
        }

        public string Value { get; }
        public bool IsMain { get; }
    }

    // Name holder for a delivery's marketing source, city, region or street.
    public class HostNamed : IMarketingSource, ICity, IRegion, IStreet
    {
        public string Name { get; set; }
        public ICity City { get; set; }
    }

    public class HostDeliveryAddress : IDeliveryAddress
    {
        public IStreet Street { get; set; }
        public IRegion Region { get; set; }
    }

    // The restaurant and this terminal.
    public class HostTerminal : IRestaurant, ITerminal, IHostTerminalSettings
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid? CrmId { get; set; }
        public bool IsMainTerminal { get; set; }
    }
}
