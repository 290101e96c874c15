/*
 * Builds plugin models from front API objects and loyalty-service responses. MapToOrder flattens
 * an order's item tree through the private MapToOrderItems overloads into a single array. In that
 * array each product or component row is followed by its modifier rows, and a compound item's
 * common modifiers come after all its components. The two MapToOrderCache overloads build cache
 * entries, one for delivery orders and one for hall or pickup orders. The reward and discount
 * mappers return null when the input they need is missing rather than building a partial model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Models.GuestAuthService.Responses;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.OrderProcessing;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings;
using Resto.Front.Api.FenviLix.Utils;

namespace Resto.Front.Api.FenviLix.Mapper;

/// <summary>
/// Static extension methods that turn braratroFront API objects and loyalty-service DTOs into the
/// plugin's own models. The methods do no I/O; each one reads its source and builds a new model.
/// </summary>
public static class MapperExtensions
{
    /// <summary>
    /// Day-first date, four-digit year and 24-hour time with seconds, used for both timestamps in
    /// MapToOrder; no culture is passed to ToString, so the colon is the current culture's time
    /// separator.
    /// </summary>
    private const string DateSerializationFormat = "dd.MM.yyyy HH:mm:ss";

    /// <summary>
    ///     Маппинг в доменный объект из объекта Api.
    /// </summary>
    /// <param name="frontDeliveryOrder">Объект доставки из Api.</param>
    /// <returns>Экземпляр объекта.</returns>
    public static Delivery MapToDelivery(this IDeliveryOrder frontDeliveryOrder)
    {
        // Stays null while the delivery has no close time, so an open delivery has no actual
        // delivery date.
        DateTimeOffset? actualDeliveryDate = null;
        if (frontDeliveryOrder.DeliveryCloseTime != null)
        {
            // The DateTimeOffset(DateTime) constructor takes its offset from the DateTime's Kind:
            // zero for UTC, the local zone's offset for local or unspecified values.
            actualDeliveryDate = new DateTimeOffset(frontDeliveryOrder.DeliveryCloseTime.Value);
        }

        // PlannedDeliveryDate and ExpectedDeliveryTime both come from ExpectedDeliverTime. An
        // Address object is always created, and its three names are null when the order has no
        // address, street or city. MapDeliveryType reads OrderType without a null check.
        return new Delivery
        {
            Id = frontDeliveryOrder.DeliveryId,
            Type = MapDeliveryType(frontDeliveryOrder.OrderType),
            SourceKey = frontDeliveryOrder.SourceId?.ToString(),
            MarketingSource = frontDeliveryOrder.MarketingSource?.Name,
            Date = new DateTimeOffset(frontDeliveryOrder.CreateTime),
            DeliveryStatus = frontDeliveryOrder.GetExtendedDeliveryStatus(),
            PlannedDeliveryDate = new DateTimeOffset(frontDeliveryOrder.ExpectedDeliverTime),
            ActualDeliveryDate = actualDeliveryDate,
            Number = frontDeliveryOrder.Number,
            ExpectedDeliveryTime = new DateTimeOffset(frontDeliveryOrder.ExpectedDeliverTime),
            Address = new Address
            {
                CityName = frontDeliveryOrder.Address?.Street?.City?.Name,
                RegionName = frontDeliveryOrder.Address?.Region?.Name,
                StreetName = frontDeliveryOrder.Address?.Street?.Name
            }
        };
    }

    /// <summary>
    ///     Маппинг экземпляра DTO <see cref="GetGuestVerificationSettingsResponse" /> в настройки
    ///     <see cref="OrderGuestAdditionSettings" />.
    /// </summary>
    /// <param name="response">Ответ из эндпоинта настроек подтверждения заказа.</param>
    /// <returns>Маппинг настроек из ответа <see cref="OrderGuestAdditionSettings" />.</returns>
    public static OrderGuestAdditionSettings MapToSettings(this GetGuestVerificationSettingsResponse response)
    {
        // The five flags are copied one to one, with no defaults or cross-checks between them.
        return new OrderGuestAdditionSettings
        {
            RequireGuestConfirmation = response.RequireGuestConfirmation,
            ByPhoneNumberWithSmsVerification = response.ByPhoneNumberWithSmsVerification,
            ByPhoneNumberWithoutVerification = response.ByPhoneNumberWithoutVerification,
            ByDynamicCodes = response.ByDynamicCodes,
            ByStaticCodes = response.ByStaticCodes
        };
    }

    /// <summary>
    ///     Маппинг в доменный объект из объекта Api.
    /// </summary>
    /// <param name="frontOrder">Объект заказа из Api.</param>
    /// <returns>Экземпляр объекта.</returns>
    public static Order MapToOrder(this IOrder frontOrder)
    {
        // Stays null while the order is still open.
        string? closeTimeString = null;
        if (frontOrder.CloseTime != null)
        {
            closeTimeString = frontOrder.CloseTime.Value.ToString(DateSerializationFormat);
        }

        // OrderTypeId is null for an order without a type. Items holds only non-deleted rows,
        // flattened by MapToOrderItems.
        return new Order
        {
            Id = frontOrder.Id,
            CloseTimeString = closeTimeString,
            Number = frontOrder.Number,
            OpenTimeString = frontOrder.OpenTime.ToString(DateSerializationFormat),
            OrderTypeId = frontOrder.OrderType?.Id,
            ExternalNumber = frontOrder.ExternalNumber,
            Items = frontOrder.Items.MapToOrderItems()
        };
    }

    /// <summary>
    ///     Маппинг в модель информации о госте.
    /// </summary>
    /// <param name="guestDto">Модель гостя.</param>
    /// <returns>Экземпляр объекта.</returns>
    public static GuestInfo MapToGuestInfo(this GuestDto guestDto)
    {
        // The DTO's LastName goes into SecondName. IsDhMember is set to true for every guest
        // mapped here, whatever the DTO holds.
        return new GuestInfo
        {
            BirthDate = guestDto.BirthDate,
            FirstName = guestDto.FirstName,
            SecondName = guestDto.LastName,
            MiddleName = guestDto.MiddleName,
            Comment = guestDto.Comment,
            CurrentBalance = guestDto.CurrentBalance,
            GuestId = guestDto.Id,
            PhoneNumber = guestDto.PhoneNumber,
            Rank = guestDto.Rank,
            Consents = guestDto.Consents,
            IsDhMember = true
        };
    }

    /// <summary>
    ///     Преобразует модель результата <see cref="MarketingCampaignResult" /> в модель <see cref="RewardInfo" />.
    /// </summary>
    /// <param name="marketingCampaignResult">Результат акции.</param>
    /// <param name="availableReward">Информация о бонусной программе.</param>
    /// <returns>Экземпляр объекта.</returns>
    public static RewardInfo? MapToRewardInfo(this MarketingCampaignResult marketingCampaignResult,
        AvailableRewardDto? availableReward)
    {
        // Without an available reward there is nothing to grant, so the campaign result alone
        // yields null.
        if (availableReward is null)
        {
            return null;
        }

        // ProductInfo is never null on this path because availableReward has already been checked.
        return new RewardInfo
        {
            RewardId = availableReward.Id,
            MarketingCampaignId = marketingCampaignResult.MarketingCampaignId,
            MarketingCampaignName = marketingCampaignResult.Name,
            BraratroRmsDiscountId = marketingCampaignResult.MarketingCampaignRmsDiscountId,
            ProductInfo = MapToProductInfo(availableReward),
            Count = availableReward.AvailableRewardsCount
        };
    }

    /// <summary>
    /// Returns null unless the campaign has at least one discount and an RMS discount id, since the
    /// id's Value is read below.
    /// </summary>
    public static DiscountInfo? MapToDiscountInfo(this MarketingCampaignResult marketingCampaignResult)
    {
        if (marketingCampaignResult.Discounts.IsNullOrEmpty() ||
            marketingCampaignResult.MarketingCampaignRmsDiscountId is null)
        {
            return null;
        }

        return new DiscountInfo
        {
            BraratroRmsDiscountId = marketingCampaignResult.MarketingCampaignRmsDiscountId.Value,
            Discounts = marketingCampaignResult.Discounts.Select(d => MapToDiscount(d)).ToList()
        };
    }

    /// <summary>
    /// ProductSize is null when no size is passed; Category goes through MapToProductCategory,
    /// which turns a null category into null.
    /// </summary>
    public static RewardProductInfo MapToRewardProductInfo(this IProduct product, IProductSize? productSize = null)
    {
        return new RewardProductInfo
        {
            Id = product.Id,
            Name = product.Name,
            DefaultCourse = product.DefaultCourse,
            IsActive = product.IsActive,
            MeasuringUnitName = product.MeasuringUnitName,
            MenuIndex = product.MenuIndex,
            Number = product.Number,
            Price = product.Price,
            Category = MapToProductCategory(product.Category),
            Type = product.Type,
            ProductSize = productSize is not null ? MapToProductSize(productSize) : null
        };
    }

    /// <summary>
    /// Also called as a plain static method with a possibly null category, so a null input returns
    /// null instead of throwing.
    /// </summary>
    public static ProductCategory? MapToProductCategory(this IProductCategory productCategory)
    {
        if (productCategory is null)
        {
            return null;
        }

        return new ProductCategory
        {
            Id = productCategory.Id,
            Name = productCategory.Name
        };
    }

    /// <summary>
    /// A null size returns null, matching MapToProductCategory.
    /// </summary>
    public static ProductSize? MapToProductSize(this IProductSize productSize)
    {
        if (productSize is null)
        {
            return null;
        }

        return new ProductSize
        {
            Id = productSize.Id,
            KitchenName = productSize.KitchenName,
            MenuIndex = productSize.MenuIndex,
            Name = productSize.Name
        };
    }

    /// <summary>
    ///     Маппинг в модель ордера для кеширования.
    /// </summary>
    /// <param name="deliveryOrder">Заказ доставки.</param>
    /// <param name="isDhMember">Признак того, что гость член ДШ.</param>
    /// <param name="isExternalOrder">Признак того, что заказ из сторонней системы.</param>
    /// <returns>Экземпляр объекта.</returns>
    public static OrderCache MapToOrderCache(this IDeliveryOrder deliveryOrder, bool isDhMember,
        bool isExternalOrder = false)
    {
        // The universal normalizer runs first, and the plain normalizer runs only when that gives
        // a blank result. Without a client or a main phone the number is empty.
        var sanitizedPhoneNumber =
            PhoneUtils.NormalizeUniversalPhoneNumber(
                deliveryOrder.Client?.Phones.FirstOrDefault(phone => phone.IsMain)?.Value);
        // An empty or whitespace-only result from the universal normalizer triggers a second
        // attempt with the plain normalizer on the same main phone.
        if (string.IsNullOrWhiteSpace(sanitizedPhoneNumber))
        {
            sanitizedPhoneNumber =
                PhoneUtils.NormalizePhoneNumber(deliveryOrder.Client?.Phones.FirstOrDefault(phone => phone.IsMain)?.Value);
        }

        // GuestId is null when CustomerIds is null, and the default of its element type when the
        // list is empty. The delivery-specific fields are filled here; the IOrder overload fills
        // none of them.
        return new OrderCache
        {
            OrderInfo = new OrderInfo
            {
                OrderId = deliveryOrder.Id,
                DeliveryId = deliveryOrder.DeliveryId,
                Status = deliveryOrder.Status,
                DeliveryStatus = deliveryOrder.GetExtendedDeliveryStatus(),
                ExpectedDeliverTime = deliveryOrder.ExpectedDeliverTime,
                PredictedDeliveryTime = deliveryOrder.PredictedDeliveryTime,
                Number = deliveryOrder.Number,
                ExternalNumber = deliveryOrder.ExternalNumber,
                IsExternalOrder = isExternalOrder
            },
            GuestInfo = new GuestInfo
            {
                PhoneNumber = sanitizedPhoneNumber,
                GuestId = deliveryOrder.CustomerIds?.FirstOrDefault(),
                IsDhMember = isDhMember
            }
        };
    }

    /// <summary>
    ///     Маппинг в модель ордера для кеширования.
    /// </summary>
    /// <param name="order">Обычный заказ, заказ в зал или самовывоз.</param>
    /// <param name="guestInfo">Информация о госте.</param>
    /// <param name="isTableOrder">Заказ в зал.</param>
    /// <returns>Экземпляр объекта.</returns>
    public static OrderCache MapToOrderCache(this IOrder order, GuestInfo? guestInfo = null,
        bool isTableOrder = false)
    {
        // guestInfo may be null, leaving the cache entry without a guest. OrderHash comes from
        // GetOrderHash, which the delivery overload does not set.
        return new OrderCache
        {
            OrderInfo = new OrderInfo
            {
                OrderId = order.Id,
                Status = order.Status,
                OrderHash = order.GetOrderHash(),
                IsTableOrder = isTableOrder,
                Number = order.Number,
                ExternalNumber = order.ExternalNumber
            },
            GuestInfo = guestInfo
        };
    }

    /// <summary>
    ///     Преобразует <see cref="BaseGuestInfo" /> в упрощенную <see cref="SimplifiedGuestInfo" />.
    /// </summary>
    /// <param name="baseGuestInfo">Базовая информация о госте.</param>
    /// <returns>Упрощенная информация о госте.</returns>
    public static SimplifiedGuestInfo MapToSimplifiedGuestInfo(this BaseGuestInfo baseGuestInfo)
    {
        // The phone number is reformatted for display and the two name parts are combined into one
        // Name by ViewFormatHelper.
        return new SimplifiedGuestInfo
        {
            Id = baseGuestInfo.Id,
            PhoneNumber = ViewFormatHelper.FormatPhoneNumber(baseGuestInfo.PhoneNumber),
            Name = ViewFormatHelper.ConvertName(baseGuestInfo.FirstName, baseGuestInfo.LastName)
        };
    }

    /// <summary>
    ///     Маппинг DTO доступных наград в модель награды плагина <see cref="PluginRewardInfo" />.
    /// </summary>
    /// <param name="product">Инофрмация о продукте в анответе от ДВ.</param>
    /// <param name="rewardId">Id доступной награды.</param>
    /// <param name="productSize">Информация о размере продукта.</param>
    /// <param name="marketingCampaignId">Id акции.</param>
    /// <param name="braratroRmsDiscountId">Списывать за счет акции ДШ в айке.</param>
    /// <returns>Модель награды плагина.</returns>
    public static PluginRewardInfo MapToRewardInfo(this IProduct product, Guid rewardId, Guid marketingCampaignId, Guid? braratroRmsDiscountId, IProductSize? productSize = null)
    {
        // Differs from the MarketingCampaignResult overload: it builds from a catalog product and
        // explicit ids, and never returns null.
        return new PluginRewardInfo
        {
            Id = rewardId,
            Name = product.Name,
            MarketingCampaignId = marketingCampaignId,
            Product = product.MapToRewardProductInfo(productSize),
            BraratroRmsDiscountId = braratroRmsDiscountId
        };
    }

    /// <summary>
    /// Code is the product's Number; SizeName is null when the item has no size.
    /// </summary>
    public static AvailableProduct MapToAvailableProduct(this IOrderProductItem productItem)
    {
        return new AvailableProduct
        {
            Code = productItem.Product.Number,
            DisplayName = productItem.Product.Name,
            SizeName = productItem.Size?.Name
        };
    }

    /// <summary>
    /// A component has no size of its own here, so the caller passes the compound item's size.
    /// </summary>
    public static AvailableProduct MapToAvailableProduct(this IOrderCompoundItemComponent component,
        IProductSize? compoundItemSize)
    {
        return new AvailableProduct
        {
            Code = component.Product.Number,
            DisplayName = component.Product.Name,
            SizeName = compoundItemSize?.Name
        };
    }

    /// <summary>
    /// Copies one loyalty operation into a Discount that keeps the order item id, discount sum and
    /// amount.
    /// </summary>
    private static Discount MapToDiscount(this LoyaltyOperation loyaltyOperation)
    {
        return new Discount
        {
            OrderItemId = loyaltyOperation.OrderItemId,
            DiscountSum = loyaltyOperation.DiscountSum,
            Amount = loyaltyOperation.Amount
        };
    }

    /// <summary>
    /// Walks the root items in order. Each kept item appends its own row before its modifier rows,
    /// so parents always come before their children in the result.
    /// </summary>
    private static OrderItem[] MapToOrderItems(this IEnumerable<IOrderRootItem> orderItems)
    {
        var orderItemsRes = new List<OrderItem>();

        foreach (var currOrderItem in orderItems)
        {
            //Пропускаем удаленные, они нам не интересны
            if (currOrderItem.Deleted)
            {
                continue;
            }

            // Root items that are neither product nor compound items produce no rows.
            switch (currOrderItem)
            {
                case IOrderProductItem productItem:
                    orderItemsRes.AddRange(productItem.MapToOrderItems());
                    break;

                case IOrderCompoundItem compoundItem:
                    orderItemsRes.AddRange(compoundItem.MapToOrderItems());
                    break;
            }
        }

        return orderItemsRes.ToArray();
    }

    private static List<OrderItem> MapToOrderItems(this IOrderProductItem productItem)
    {
        // The product row goes first, then its assigned modifiers with ParentId set to the product
        // item's Id and type Modifier.
        var productItems = new List<OrderItem> { productItem.MapToOrderItem() };
        productItems.AddRange(MapModifiersToOrderItems(productItem.AssignedModifiers, productItem.Id,
            OrderItemType.Modifier));
        return productItems;
    }

    private static List<OrderItem> MapToOrderItems(this IOrderCompoundItem compoundItem)
    {
        IReadOnlyList<IOrderCompoundItemComponent> components = compoundItem.GetComponents();

        // The compound amount is split evenly across components: amount 3 with 2 components gives
        // 1.5 each. An empty component list makes this decimal division throw
        // DivideByZeroException.
        decimal componentAmount = compoundItem.Amount / components.Count;

        var orderItems = new List<OrderItem>();
        foreach (IOrderCompoundItemComponent component in components)
        {
            orderItems.Add(component.MapToOrderItem(compoundItem, componentAmount));
            // A component's own modifiers are parented to that component's Id.
            orderItems.AddRange(MapModifiersToOrderItems(component.Modifiers, component.Id, OrderItemType.Modifier));
        }

        // Common modifiers are appended after all components and are parented to the primary
        // component's Id, with type CommonModifier so they can be told apart from per-component
        // modifiers.
        orderItems.AddRange(MapModifiersToOrderItems(compoundItem.CommonModifiers, compoundItem.PrimaryComponent.Id,
            OrderItemType.CommonModifier));

        return orderItems;
    }

    private static IEnumerable<OrderItem> MapModifiersToOrderItems(IReadOnlyList<IOrderModifierItem>? modifiers,
        Guid parentId, OrderItemType itemType)
    {
        // A null modifier list maps to no rows instead of failing.
        if (modifiers is null)
        {
            return Enumerable.Empty<OrderItem>();
        }

        // Select is lazy, but every caller passes the result to AddRange, which enumerates it at
        // once.
        return modifiers.Select(modifier => modifier.MapToOrderItem(parentId, itemType));
    }

    private static OrderItem MapToOrderItem(this IOrderProductItem frontItem)
    {
        // Sum and SumAfterDiscount both take Cost, while SumAfterAllDiscounts takes ResultSum.
        return new OrderItem
        {
            ProductName = frontItem.Product?.Name,
            Id = frontItem.Id,
            ProductCategory = frontItem.Product?.Category?.Name,
            Comment = frontItem.Comment?.Comment,
            SumAfterDiscount = frontItem.Cost,
            SumAfterAllDiscounts = frontItem.ResultSum,
            ProductCode = frontItem.Product?.Number,
            Amount = frontItem.Amount,
            Sum = frontItem.Cost,
            PrintTime = frontItem.PrintTime,
            Size = frontItem.Size?.Name,
            ItemType = OrderItemType.ProductItem
        };
    }

    private static OrderItem MapToOrderItem(this IOrderCompoundItemComponent component,
        IOrderCompoundItem compoundItem, decimal amount)
    {
        // Comment, print time, size and ParentId come from the enclosing compound item. Cost and
        // ResultSum come from the component, and Amount is the share computed by the caller.
        return new OrderItem
        {
            Id = component.Id,
            ProductName = component.Product?.Name,
            ProductCategory = component.Product?.Category?.Name,
            Comment = compoundItem.Comment?.Comment,
            SumAfterDiscount = component.Cost,
            SumAfterAllDiscounts = component.ResultSum,
            ProductCode = component.Product?.Number,
            Amount = amount,
            Sum = component.Cost,
            PrintTime = compoundItem.PrintTime,
            Size = compoundItem.Size?.Name,
            ParentId = compoundItem.Id,
            ItemType = OrderItemType.CompoundComponent
        };
    }

    private static OrderItem MapToOrderItem(this IOrderModifierItem orderModifier, Guid parentId,
        OrderItemType itemType)
    {
        // Modifier rows carry no comment, print time or size; ParentId and ItemType come from the
        // caller, which decides whether the row is a regular or a common modifier.
        return new OrderItem
        {
            Id = orderModifier.Id,
            Amount = orderModifier.Amount,
            ProductName = orderModifier.Product?.Name,
            ProductCategory = orderModifier.Product?.Category?.Name,
            SumAfterDiscount = orderModifier.Cost,
            SumAfterAllDiscounts = orderModifier.ResultSum,
            ProductCode = orderModifier.Product?.Number,
            Sum = orderModifier.Cost,
            ParentId = parentId,
            ItemType = itemType
        };
    }

    private static DeliveryType MapDeliveryType(IOrderType orderType)
    {
        // Any service type other than the three listed is treated as courier delivery.
        return orderType.OrderServiceType switch
        {
            OrderServiceTypes.Common => DeliveryType.Common,
            OrderServiceTypes.DeliveryByCourier => DeliveryType.Delivery,
            OrderServiceTypes.DeliveryPickUp => DeliveryType.SelfPickup,
            _ => DeliveryType.Delivery
        };
    }

    private static ProductInfo? MapToProductInfo(AvailableRewardDto? availableReward)
    {
        if (availableReward is null)
        {
            return null;
        }

        // Null Categories or Products give null lists rather than empty ones. Distinct compares
        // the new objects with the Equals of AvailableProductCategory and AvailableProduct; under
        // reference equality every new object counts as distinct.
        return new ProductInfo
        {
            AvailableProductCategories = availableReward.Categories
                ?.Select(c => new AvailableProductCategory
                {
                    DisplayName = c
                }).Distinct().ToList(),
            AvailableProducts = availableReward.Products
                ?.Select(ap
                    => new AvailableProduct
                    {
                        Code = ap.Code,
                        SizeName = ap.Size
                    }).Distinct().ToList()
        };
    }
}
