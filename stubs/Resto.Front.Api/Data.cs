// Stand-in for the host SDK's data types (Resto.Front.Api.Data.*), written from the plug-in's use of them; not the real SDK.
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum DeliveryStatus
    {
        Unconfirmed,
        New,
        Waiting,
        OnWay,
        Delivered,
        Closed,
        Cancelled
    }

    // Added is the state of an item not yet sent to the kitchen.
    public enum OrderItemStatus
    {
        Added,
        PrintedNotCooking,
        CookingStarted,
        CookingCompleted,
        Served
    }

    public enum OrderItemCourse
    {
    }

    public enum OrderServiceTypes
    {
        Common,
        DeliveryByCourier,
        DeliveryPickUp
    }

    // New is the state of a payment just added to the order.
    public enum PaymentStatus
    {
        New,
        Storned
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        string OriginName { get; }
        string ExternalNumber { get; }
        IOrderType OrderType { get; }
        DateTime OpenTime { get; }
        DateTime? CloseTime { get; }
        IReadOnlyList<Guid> CustomerIds { get; }
        IReadOnlyList<IOrderGuestItem> Guests { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<IAppliedDiscountItem> AppliedDiscounts { get; }
        decimal FullSum { get; }
        decimal ResultSum { get; }
    }

    public interface IDeliveryOrder : IOrder
    {
        Guid DeliveryId { get; }
        IClient Client { get; }
        DeliveryStatus DeliveryStatus { get; }
        DateTime CreateTime { get; }
        DateTime ExpectedDeliverTime { get; }
        DateTime? PredictedDeliveryTime { get; }
        DateTime? ActualDeliverTime { get; }
        DateTime? DeliveryCloseTime { get; }
        Guid? SourceId { get; }
        IMarketingSource MarketingSource { get; }
        IDeliveryAddress Address { get; }
    }

    public interface IOrderRootItem
    {
        Guid Id { get; }
        bool Deleted { get; }
        OrderItemStatus Status { get; }
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        IProductSize Size { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal? ResultSum { get; }
        IOrderItemComment Comment { get; }
        DateTime? PrintTime { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IProductSize Size { get; }
        decimal Amount { get; }
        IOrderItemComment Comment { get; }
        DateTime? PrintTime { get; }
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Cost { get; }
        decimal? ResultSum { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        Guid Id { get; }
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Cost { get; }
        decimal? ResultSum { get; }
    }

    public interface IOrderItemComment
    {
        string Comment { get; }
    }

    public interface IOrderGuestItem
    {
    }

    public interface IOrderType
    {
        Guid Id { get; }
        OrderServiceTypes OrderServiceType { get; }
    }

    public interface IDiscountType
    {
        Guid Id { get; }
    }

    public interface IDiscountItem
    {
        IDiscountType DiscountType { get; }
    }

    public interface IAppliedDiscountItem
    {
        IDiscountItem Discount { get; }
        IReadOnlyDictionary<Guid, decimal> DiscountSumByOrderItemId { get; }
    }

    public interface IPaymentItem
    {
        PaymentStatus Status { get; }
        IPaymentType Type { get; }
    }

    public interface IMarketingSource
    {
        string Name { get; }
    }

    public interface IDeliveryAddress
    {
        IStreet Street { get; }
        IRegion Region { get; }
    }

    public interface IStreet
    {
        string Name { get; }
        ICity City { get; }
    }

    public interface ICity
    {
        string Name { get; }
    }

    public interface IRegion
    {
        string Name { get; }
    }
}

namespace Resto.Front.Api.Data.Brd
{
    public interface IClient
    {
        Guid Id { get; }
        IReadOnlyList<IClientPhone> Phones { get; }
    }

    public interface IClientPhone
    {
        bool IsMain { get; }
        string Value { get; }
    }

    public class PhoneDto
    {
        public bool IsMain { get; set; }
        public string PhoneValue { get; set; }
    }
}

namespace Resto.Front.Api.Data.Assortment
{
    /// <summary>
    /// This stub gives ProductType no members, so only its default value exists, whereas the SDK's
    /// enum has named members for the kinds of product.
    /// </summary>
    public enum ProductType
    {
    }

    public interface IProduct
    {
        Guid Id { get; }
        string Name { get; }
        string Number { get; }
        string MeasuringUnitName { get; }
        decimal Price { get; }
        bool IsActive { get; }
        int MenuIndex { get; }
        ProductType Type { get; }
        OrderItemCourse DefaultCourse { get; }
        IProductCategory Category { get; }
        IProductScale Scale { get; }
    }

    public interface IProductSize
    {
        Guid Id { get; }
        string Name { get; }
        string KitchenName { get; }
        int MenuIndex { get; }
    }

    public interface IProductCategory
    {
        Guid Id { get; }
        string Name { get; }
    }

    public interface IProductScale
    {
    }

    // A stop-list key: equal when product and size are the same objects.
    public sealed class ProductAndSize : IEquatable<ProductAndSize>
    {
        private readonly IProduct _product;
        private readonly IProductSize _size;

        public ProductAndSize(IProduct product, IProductSize size)
        {
            _product = product;
            _size = size;
        }

        public bool Equals(ProductAndSize other) =>
            other != null && Equals(_product, other._product) && Equals(_size, other._size);

        public override bool Equals(object obj) => Equals(obj as ProductAndSize);

        public override int GetHashCode() =>
            ((_product?.GetHashCode() ?? 0) * 397) ^ (_size?.GetHashCode() ?? 0);
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public enum FiscalPaymentTypeGroup
    {
    }

    public interface IPaymentType
    {
        string Name { get; }
    }

    public interface IPaymentDataContext
    {
    }
}

namespace Resto.Front.Api.Data.Cheques
{
    public class BillCheque
    {
        public XElement AfterFooter { get; set; }
    }

    public class CashCheque
    {
        public XElement AfterCheque { get; set; }
    }
}

namespace Resto.Front.Api.Data.Common
{
    public class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity)
        {
            Entity = entity;
        }

        public T Entity { get; }
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }

    public interface IRestaurant
    {
        Guid? CrmId { get; }
    }

    public interface ITerminal
    {
        Guid Id { get; }
    }

    public interface IHostTerminalSettings
    {
        bool IsMainTerminal { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.View
{
    // Digits is 1 so that a dialog that leaves the mode unset asks for no numeric input.
    public enum NumericInputMode
    {
        Digits = 1
    }

    public class ExtendedInputDialogSettings
    {
        public bool EnableBarcode { get; set; }
        public bool EnableCardSlider { get; set; }
        public string TabTitleBarcode { get; set; }
        public NumericInputMode NumericInputMode { get; set; }
    }

    public interface IInputDialogResult
    {
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode)
        {
            Barcode = barcode;
        }

        public string Barcode { get; }
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result)
        {
            Result = result;
        }

        public string Result { get; }
    }
}
