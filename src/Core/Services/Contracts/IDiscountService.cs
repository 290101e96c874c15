using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Core.Services.Contracts;

/// <summary>
/// Service for working with discounts in Front.API orders
/// </summary>
public interface IDiscountService
{
    /// <summary>
    /// Get the amount of the prize to apply
    /// </summary>
    /// <param name="appliedRewards"></param>
    /// <returns></returns>
    Dictionary<Guid, decimal> GetDiscountSumsByDiscountId(List<PluginRewardInfo> appliedRewards);

    /// <summary>
    /// Get a list of discounts to be applied and deleted
    /// </summary>
    /// <param name="cachedRecord"></param>
    /// <param name="activeDiscounts"></param>
    /// <returns></returns>
    DiscountActions GetDiscountActions(OrderCache cachedRecord, List<DiscountInfo> activeDiscounts);

    /// <summary>
    /// Apply discounts to Front.Api order
    /// </summary>
    /// <param name="order"></param>
    /// <param name="cachedRecord"></param>
    /// <param name="operationService"></param>
    /// <param name="discountActions"></param>
    /// <returns></returns>
    bool ApplyDiscounts(IOrder order, OrderCache cachedRecord, IOperationService operationService, DiscountActions discountActions);

    /// <summary>
    /// Remove unavailable discounts from order
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <param name="cachedRecord"></param>
    void RemoveUnavailableDiscounts(IOrder order, OrderCache cachedRecord);

    /// <summary>
    /// Release all discounts from the order in Front.Api
    /// </summary>
    /// <param name="cachedRecord">Cached order</param>
    /// <param name="order">Front.Api order</param>
    /// <param name="operationService">Front.Api service for working with the order</param>
    void RemoveAppliedDiscounts(OrderCache cachedRecord, IOrder order, IOperationService operationService);
}
