/*
 * Manages gift rewards on an order, keeping the per-order cache record from storage in step with
 * the order. ApplyRewards compares a new selection with the cached applied rewards, deletes
 * dropped reward items and adds new ones as items at full discount in one edit session, and
 * restores the cache if that fails. ApplyRewardsToExternalOrder turns positions already present in
 * an order into reward discounts. The removal methods delete reward items and then their discounts
 * in separate submits before trimming the cache. GetGuestRewards builds the pickable list from
 * menu products, with one entry per size for products that have a scale.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Mapper;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.FenviLix.Core.Services
{
    public sealed class RewardService : IRewardService
    {
        /// <summary>
        /// Sizes per product scale. GetRewardsInfo fills this on first use of each scale and
        /// nothing clears it, so each scale is fetched from the plugin context only once per
        /// service instance.
        /// </summary>
        private readonly Dictionary<IProductScale, IReadOnlyList<IProductSize>> _productSizesByScale;
        private readonly IStorage _storage;        
        private readonly IDiscountService _discountService;
        /// <summary>
        /// Menu products keyed by product id, taken from MenuInfo in the constructor.
        /// AddRewardsToOrder resolves reward products here, and GetGuestRewards scans it for
        /// candidates.
        /// </summary>
        private readonly IReadOnlyDictionary<Guid, IProduct> _productsByProductId;
        private readonly IPluginLogger _logger;
        private readonly IPluginContextService _pluginContextService;

        public RewardService(
            IStorage storage,
            MenuInfo menuInfo,            
            IDiscountService discountService,
            IPluginLogger logger,
            IPluginContextService pluginContextService)
        {
            _storage = storage;
            _productsByProductId = menuInfo.Value;            
            _discountService = discountService;
            _logger = logger;
            _pluginContextService = pluginContextService;

            _productSizesByScale = new Dictionary<IProductScale, IReadOnlyList<IProductSize>>();
        }

        /// <summary>
        /// Returns false when the order has no cache record or the selection matches the applied
        /// set under Equals. Otherwise it returns true only if something was added. Example:
        /// applied {A,B}, selected {B,C} removes A, adds C and returns true. Selected {B} only
        /// removes A and returns false.
        /// </summary>
        public bool ApplyRewards(
            IOrder order,
            IOperationService operationService,
            List<PluginRewardInfo> selectedRewards)
        {
            var cachedRecord = _storage.GetById(order.Id);
            if (cachedRecord == null)
            {
                return false;
            }

            // Holds the previous list so the catch block can put it back. The property is
            // reassigned below, not mutated, so this reference still points at the old contents.
            var initialRewards = cachedRecord.AppliedRewards;

            // With no earlier rewards, the whole selection counts as new and is used as is.
            var rewardsToAdd = cachedRecord.AppliedRewards is null 
                ? selectedRewards 
                : selectedRewards
                    .Where(sg => !cachedRecord.AppliedRewards.Any(r => r.Equals(sg)))
                    .ToList();

            // This is null when nothing was applied before. IsNullOrEmpty treats null like an
            // empty list.
            var rewardsToRemove = cachedRecord.AppliedRewards?
                .Where(ag => !selectedRewards.Any(r => r.Equals(ag)))
                .ToList();

            var rewardsToRemoveIsNullOrEmpty = rewardsToRemove.IsNullOrEmpty();
            var rewardsToAddIsNullOrEmpty = rewardsToAdd.IsNullOrEmpty();

            if (rewardsToRemoveIsNullOrEmpty && rewardsToAddIsNullOrEmpty)
            {
                return false;
            }

            // The order is fetched again through the operation service, and that fetched copy is
            // what the edit session changes.
            var curOrder = operationService.TryGetOrderById(order.Id);
            try
            {
                // The new selection is stored first so UpdateData below saves it. On failure the
                // catch writes initialRewards back.
                cachedRecord.AppliedRewards = selectedRewards;
                operationService.GetProductSizes();
                // All added reward items go to the order's first guest.
                var guest = curOrder.Guests.FirstOrDefault();
                var editSession = operationService.CreateEditSession();

                // Deletions and additions share one edit session, so they are submitted together
                // by the single SubmitChanges below.
                if (!rewardsToRemoveIsNullOrEmpty)
                {
                    RemoveOrderRewards(rewardsToRemove!, curOrder, editSession);
                }

                // Product ids of the rewards being removed. When a reward discount is rebuilt,
                // their per-item sums are left out of it.
                var productIdsToRemove = rewardsToRemove?.Select(r => r.Product.Id).ToHashSet() ?? new HashSet<Guid>();
                if (!rewardsToAddIsNullOrEmpty)
                {
                    AddRewardsToOrder(rewardsToAdd, productIdsToRemove, curOrder, guest, operationService, editSession);
                }

                // RewardsToAdd holds only the newly added part, while AppliedRewards holds the
                // full selection.
                cachedRecord.RewardsToAdd = rewardsToAdd;
                // Storage is updated before the submit. If SubmitChanges throws, the catch
                // overwrites this with the restored values.
                _storage.UpdateData(cachedRecord, order);
                operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
            }
            catch (Exception e)
            {
                var rewardListStr = string.Join(
                    " ,",
                    selectedRewards.Select(r => r.Name));

                var errorMessage = $"Не удалось обработать подарки для заказа: {order.Id} " +
                                   $"список подарков: {rewardListStr}";

                _logger.LogError(errorMessage, e);

                // Rollback: the old applied list comes back and RewardsToAdd is cleared before
                // rethrowing. Nothing was submitted, so the order itself is not changed.
                cachedRecord.AppliedRewards = initialRewards;
                cachedRecord.RewardsToAdd = null;
                _storage.UpdateData(cachedRecord, order);
                throw;
            }

            return !rewardsToAddIsNullOrEmpty;
        }

        /// <summary>
        /// Each DTO names a discount type, a main position and optional child positions already
        /// present in the order. Their prices or costs are summed into a flexible-sum discount, and
        /// a selective discount limits it to those positions. Example: a main item at 300 and a
        /// child component costing 50 give a 350 discount on those two. A missing discount type or
        /// main position throws, and nothing is submitted because all DTOs share one session.
        /// </summary>
        public void ApplyRewardsToExternalOrder(
            IOrder order,
            OrderCache cachedRecord,
            IReadOnlyCollection<AppliedRewardDto> appliedRewards)
        {
            _logger.LogInformation($"Try to add rewards to order [{order.Id}].");

            var operationService = _pluginContextService.GetOperationService();
            var editSession = operationService.CreateEditSession();
            var rewards = new List<RewardInfo>();

            try
            {
                foreach (var appliedRewardDto in appliedRewards)
                {
                    var discountType = operationService.GetDiscountTypeById(appliedRewardDto.BraratroRmsDiscountId);
                    if (discountType is null)
                    {
                        throw new Exception($"Discount type with id: {appliedRewardDto.BraratroRmsDiscountId} was not found");
                    }

                    var rewardItems = new List<IOrderProductItem>();
                    var rewardComponents = new List<IOrderCompoundItemComponent>();
                    var availableProducts = new List<AvailableProduct>();

                    var positionCost = AddRewardPosition(
                        order,
                        appliedRewardDto.OrderItemPositionId,
                        rewardItems,
                        rewardComponents,
                        availableProducts);

                    if (positionCost is null)
                    {
                        throw new Exception($"Product item with id: {appliedRewardDto.OrderItemPositionId} was not found");
                    }

                    var flexibleSumDiscountSum = positionCost.Value;
                    // Child positions that cannot be found are skipped silently and add nothing to
                    // the sum.
                    if (appliedRewardDto.ChildItems is not null)
                    {
                        for (var i = 0; i < appliedRewardDto.ChildItems.Length; i++)
                        {
                            var childPositionCost = AddRewardPosition(
                                order,
                                appliedRewardDto.ChildItems[i],
                                rewardItems,
                                rewardComponents,
                                availableProducts);

                            if (childPositionCost is not null)
                            {
                                flexibleSumDiscountSum += childPositionCost.Value;
                            }
                        }
                    }

                    // Records the reward, with its positions mapped as available products, for the
                    // guest info. The list is assigned to the cache only after the submit
                    // succeeds.
                    rewards.Add(new RewardInfo
                    {
                        BraratroRmsDiscountId = appliedRewardDto.BraratroRmsDiscountId,
                        ProductInfo = new ProductInfo
                        {
                            AvailableProducts = availableProducts
                        }
                    });

                    // Null rather than an empty list is passed when no compound components
                    // matched.
                    var orderItemComponents = rewardComponents.Count > 0 
                        ? rewardComponents
                        : null;

                    editSession.AddFlexibleSumDiscount(flexibleSumDiscountSum, discountType, order);
                    editSession.ChangeSelectiveDiscount(
                        order,
                        discountType,
                        rewardItems,
                        null,
                        orderItemComponents);
                }

                // This submit is the only point where the queued discounts reach the order.
                operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());

                cachedRecord.GuestInfo.Rewards = rewards;
            }
            catch (Exception ex)
            {
                _logger.LogError($"Не удалось добавить подарки в заказ: {order.Id}", ex);
                throw;
            }
        }

        /// <summary>
        /// Rewards flagged ShouldDelete are removed first. Only if none are flagged, the method
        /// removes applied rewards whose marketing campaign no longer appears among the guest's
        /// rewards. The order items are deleted, then their discounts, then the cache is trimmed.
        /// </summary>
        public void RemoveUnavailableRewards((
            IOrder order,
            IOperationService operationService,
            IViewManager viewManager) context)
        {
            var cachedRecord = _storage.GetById(context.order.Id);

            if (cachedRecord == null)
            {
                return;
            }

            List<PluginRewardInfo>? rewardsToRemove = cachedRecord.AppliedRewards?
                .Where(ar => ar.ShouldDelete)
                .ToList();

            if (rewardsToRemove.IsNullOrEmpty())
            {
                // Because of the != true comparison, a null guest reward list matches nothing, so
                // every applied reward is chosen for removal.
                rewardsToRemove = cachedRecord.AppliedRewards?
                    .Where(ar => cachedRecord.GuestInfo.Rewards?.Any(r => r.MarketingCampaignId == ar.MarketingCampaignId) != true)
                    .ToList();
            }

            // If no order item carries one of these ItemIds, RemoveRewards runs without a session.
            // RemoveOrderRewards then matches nothing and so never needs one, and only the cache
            // is saved.
            if (HasOrderRewardsToRemove(context.order, rewardsToRemove))
            {
                RemoveRewardsFromOrder(context.order, cachedRecord, context.operationService, rewardsToRemove!);
            }
            else
            {
                RemoveRewards(cachedRecord, context.order, context.operationService, rewardsToRemove);
            }

            RemoveRewardDiscounts(context.order, context.operationService, rewardsToRemove);

            // Filters by campaign id, so every applied reward of a removed campaign goes.
            // rewardsToRemove is null only when AppliedRewards is null, and then ?. stops before
            // the lambda runs.
            cachedRecord.AppliedRewards = cachedRecord.AppliedRewards?
                .Where(ar => !rewardsToRemove!.Any(r => r.MarketingCampaignId == ar.MarketingCampaignId))
                .ToList();

            _storage.UpdateData(cachedRecord, context.order);
        }

        /// <summary>
        /// Removes every applied reward: items first, submitted only if one was deleted, then their
        /// discounts in a separate submit, then AppliedRewards is cleared. Errors are logged and
        /// swallowed, so callers carry on with the order as it stands.
        /// </summary>
        public void RemoveAppliedRewards(
            OrderCache cachedRecord,
            IOrder order,
            IOperationService operationService)
        {
            var rewardsToRemove = cachedRecord.AppliedRewards;
            if (rewardsToRemove.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var editSession = _pluginContextService.CreateEditSession();
                if (RemoveRewards(cachedRecord, order, operationService, rewardsToRemove, editSession))
                {
                    operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
                }

                RemoveRewardDiscounts(order, operationService, rewardsToRemove);

                cachedRecord.AppliedRewards = null;
                _storage.UpdateData(cachedRecord, order);
            }
            catch (Exception ex)
            {
                _logger.LogError("Ошибка при удалении подарков гостя", ex);
            }
        }

        /// <summary>
        /// Rewards are removed first. The order is then fetched again so the discount service works
        /// on the order after those submits.
        /// </summary>
        public void RemoveAppliedLoyalty(
            OrderCache cachedRecord,
            IOrder order,
            IOperationService operationService)
        {
            RemoveAppliedRewards(cachedRecord, order, operationService);

            var curOrder = operationService.GetOrderById(order.Id);
            _discountService.RemoveAppliedDiscounts(cachedRecord, curOrder, operationService);
        }

        /// <summary>
        /// Method returns true, if any entity is deleted from order
        /// </summary>
        public bool RemoveRewards(
            OrderCache cachedRecord,
            IOrder order,
            IOperationService operationService,
            List<PluginRewardInfo>? rewardsToRemove,
            IEditSession? editSession = null)
        {
            // Null or empty input means nothing to do, and no storage write happens.
            if (rewardsToRemove.IsNullOrEmpty())
            {
                return false;
            }

            // Удаляем ранее добавленные в заказ подарки
            try
            {
                // Deletions are only queued in editSession, and the caller decides whether to
                // submit. With a null session this throws as soon as a matching item is found.
                var entityDeleted = RemoveOrderRewards(rewardsToRemove!, order, editSession);

                // Saves the record as the caller left it. This method does not change
                // AppliedRewards on success.
                _storage.UpdateData(cachedRecord, order);
                return entityDeleted;
            }
            catch (Exception)
            {
                // On failure the list being removed is written back as the applied rewards and
                // saved before rethrowing.
                cachedRecord.AppliedRewards = rewardsToRemove;
                _storage.UpdateData(cachedRecord, order);

                throw;
            }
        }

        /// <summary>
        /// Метод, возвращающий список доступных гостю подарков
        /// </summary>
        public List<MarketingCampaignRewardInfo> GetGuestRewards(Guid orderId)
        {
            // Builds the pickable reward list from the guest's cached rewards. Empty when there is
            // no record, no guest info or no rewards.
            _logger.LogInformation($"Get cached rewards for order [{orderId}]...");
            var cachedRecord = _storage.GetById(orderId);

            var result = new List<MarketingCampaignRewardInfo>();
            if (cachedRecord is null ||
                cachedRecord.GuestInfo?.Rewards == null ||
                cachedRecord.GuestInfo?.Rewards.Count == 0)
            {
                return result;
            }

            // A product is left out whenever this map has a key for it with no size, whatever
            // amount that key holds.
            var productsAmounts = _pluginContextService.GetStopListProductsRemainingAmounts();
            // Category names and product codes are pooled across all the guest's rewards first.
            // Menu products are then matched once by ordinal category name or product number.
            var rewardCategories = cachedRecord.GuestInfo.Rewards
                .Where(r => r.ProductInfo.AvailableProductCategories is not null)
                .SelectMany(r => r.ProductInfo.AvailableProductCategories)
                .Select(c => c.DisplayName)
                .ToList();

            var rewardProductCodes = cachedRecord.GuestInfo.Rewards
                .Where(r => r.ProductInfo.AvailableProducts is not null)
                .SelectMany(r => r.ProductInfo.AvailableProducts)
                .Select(p => p.Code)
                .ToList();

            var marketingProgramProducts = _productsByProductId
                .Where(p => rewardCategories.Any(c => string.Equals(c, p.Value.Category?.Name, StringComparison.Ordinal)) ||
                            rewardProductCodes.Any(pc => string.Equals(pc, p.Value.Number, StringComparison.Ordinal)))
                .Select(p => p.Value);

            var availableProducts = new List<IProduct>();
            foreach (var product in marketingProgramProducts)
            {
                // The product is fetched again by id, so IsActive and Price come from the plugin
                // context at call time. Only active products with a price above zero and no
                // size-less stop-list entry are kept.
                var refreshedProduct = _pluginContextService.GetProductById(product.Id);
                if (refreshedProduct.IsActive &&
                    !productsAmounts.ContainsKey(new ProductAndSize(refreshedProduct, null)) &&
                    refreshedProduct.Price > decimal.Zero)
                {
                    availableProducts.Add(refreshedProduct);
                }
            }

            foreach (var marketingProgramProduct in cachedRecord.GuestInfo.Rewards)
            {
                var marketingProgram = new MarketingCampaignRewardInfo
                {
                    Id = marketingProgramProduct.MarketingCampaignId,
                    Name = marketingProgramProduct.MarketingCampaignName,
                    PossibleRewardsCount = marketingProgramProduct.Count,
                    Rewards = new()
                };

                // Narrows the pooled products back to this campaign's own codes or categories. The
                // == true comparisons turn a null list into no match.
                var productsByMarketingProgram = availableProducts
                    .Where(p => marketingProgramProduct.ProductInfo.AvailableProducts?
                                    .Any(ap => ap.Code == p.Number) == true ||
                                marketingProgramProduct.ProductInfo.AvailableProductCategories?
                                    .Any(pc => string.Equals(pc.DisplayName, p.Category?.Name, StringComparison.Ordinal)) == true);

                marketingProgram.Rewards = GetRewardsInfo(productsByMarketingProgram, marketingProgramProduct);

                // Campaigns that end up with no reward entries are left out of the result.
                if (!marketingProgram.Rewards.IsNullOrEmpty())
                {
                    result.Add(marketingProgram);
                }
            }

            return result;
        }

        /// <summary>
        /// Searches top-level product items by id first, then the components of each compound item.
        /// On a match it fills the matching list and availableProducts and returns the item's price
        /// or the component's cost. Components are mapped with their compound item's size. Returns
        /// null with all lists untouched when the id is found nowhere.
        /// </summary>
        private static decimal? AddRewardPosition(
            IOrder order,
            Guid positionId,
            List<IOrderProductItem> rewardItems,
            List<IOrderCompoundItemComponent> rewardComponents,
            List<AvailableProduct> availableProducts)
        {
            var rewardProductItem = order.Items
                .OfType<IOrderProductItem>()
                .FirstOrDefault(orderItem => orderItem.Id == positionId);

            if (rewardProductItem is not null)
            {
                rewardItems.Add(rewardProductItem);
                availableProducts.Add(rewardProductItem.MapToAvailableProduct());
                return rewardProductItem.Price;
            }

            foreach (IOrderCompoundItem compoundItem in order.Items.OfType<IOrderCompoundItem>())
            {
                var rewardComponentItem = compoundItem
                    .GetComponents()
                    .FirstOrDefault(itemComponent => itemComponent.Id == positionId);

                if (rewardComponentItem is not null)
                {
                    rewardComponents.Add(rewardComponentItem);
                    availableProducts.Add(rewardComponentItem.MapToAvailableProduct(compoundItem.Size));

                    return rewardComponentItem.Cost;
                }
            }

            return null;
        }

        /// <summary>
        /// For each discount id, the existing per-item sums of that discount are kept, minus
        /// products being removed. Each reward is added as a new item of quantity 1, with its full
        /// price as its discount sum, so the gift costs nothing. Example: kept (i1,200) plus a new
        /// reward priced 150 gives [(i1,200),(new,150)], total 350.
        /// </summary>
        private void AddRewardsToOrder(
            List<PluginRewardInfo> rewardsToAdd,
            HashSet<Guid> productIdsToRemove,
            IOrder order,
            IOrderGuestItem guest,
            IOperationService operationService,
            IEditSession editSession)
        {
            var groupsByDiscountRewards = GetGroupsByDiscountRewards(rewardsToAdd);
            foreach (var rewardGroups in groupsByDiscountRewards)
            {
                var discountType = operationService.GetDiscountTypeById(rewardGroups.Key);
                if (discountType == null)
                {
                    throw new Exception($"Discount with id:{rewardGroups.Key} was not found");
                }

                // A flexible-sum discount is created below only when this type is not yet applied.
                // Otherwise the existing one is only re-targeted.
                var existingFlexibleSumDiscount = order.AppliedDiscounts
                    .FirstOrDefault(d => d.Discount.DiscountType.Id == discountType.Id);

                var itemDiscountSums = GetExistingRewardDiscountSums(
                    order,
                    discountType,
                    productIdsToRemove);

                foreach (var reward in rewardGroups)
                {
                    // A reward whose product is not in the menu dictionary aborts the whole
                    // operation, and ApplyRewards then rolls the cache back.
                    if (!_productsByProductId.TryGetValue(reward.Product.Id, out var product))
                    {
                        throw new Exception($"Product with id:{reward.Id} was not found");
                    }

                    var productSize = GetProductSize(reward, operationService);
                    var itemId = Guid.NewGuid();
                    // The new item id is written onto the reward object. That object also sits in
                    // the selection stored as AppliedRewards, which is how RemoveOrderRewards and
                    // HasOrderRewardsToRemove find the item later.
                    reward.ItemId = itemId;
                    editSession.AddOrderProductItem(
                        itemId,
                        1,
                        product,
                        order,
                        guest,
                        productSize);

                    itemDiscountSums.Add((itemId, product.Price));
                }

                // The total is used only when the discount is created here. The selective discount
                // below gets the per-item sums in every case.
                var discountsSum = itemDiscountSums.Sum(p => p.Item2);

                if (existingFlexibleSumDiscount == null)
                {
                    editSession.AddFlexibleSumDiscount(discountsSum, discountType, order);
                }

                editSession.ChangeSelectiveDiscount(itemDiscountSums, order, discountType);
            }
        }

        /// <summary>
        /// Only product items whose product id is excluded are dropped. Entries for other ids, such
        /// as components or items no longer in the order, are kept. Example: {i1:100, i2:80} with
        /// i1's product excluded gives [(i2,80)]. An empty list is returned when the discount is
        /// not applied.
        /// </summary>
        private static List<(Guid, decimal)> GetExistingRewardDiscountSums(
            IOrder order,
            IDiscountType discountType,
            HashSet<Guid> excludedProductIds)
        {
            var existingFlexibleSumDiscount = order.AppliedDiscounts
                .FirstOrDefault(d => d.Discount.DiscountType.Id == discountType.Id);

            if (existingFlexibleSumDiscount == null)
            {
                return new List<(Guid, decimal)>();
            }

            var productIdsByItemId = order.Items
                .OfType<IOrderProductItem>()
                .ToDictionary(
                    i => i.Id,
                    i => i.Product.Id);

            return existingFlexibleSumDiscount.DiscountSumByOrderItemId
                .Where(kv => !productIdsByItemId.TryGetValue(kv.Key, out var productId) || !excludedProductIds.Contains(productId))
                .Select(kv => (kv.Key, kv.Value))
                .ToList();
        }

        /// <summary>
        /// Rewards without a discount id are left out here. AddRewardsToOrder therefore adds no
        /// item for them.
        /// </summary>
        private IEnumerable<IGrouping<Guid, PluginRewardInfo>> GetGroupsByDiscountRewards(
            List<PluginRewardInfo> rewards)
        {
            return rewards
                .Where(g => g.BraratroRmsDiscountId.HasValue)
                .GroupBy(g => g.BraratroRmsDiscountId!.Value);

        }

        /// <summary>
        /// The size is resolved through the operation service by the stored size id. Null means the
        /// item is added without a size.
        /// </summary>
        private IProductSize? GetProductSize(
            PluginRewardInfo reward,
            IOperationService operationService)
        {
            return reward.Product?.ProductSize is not null
                ? operationService.GetProductSizeById(reward.Product.ProductSize.Id)
                : null;
        }

        /// <summary>
        /// An item matches only when both its product id and item id equal the reward's. A reward
        /// with no ItemId, or one whose item was replaced, is skipped. A missing session is an
        /// error only once something matches. Returns true if any deletion was queued.
        /// </summary>
        private bool RemoveOrderRewards(
            List<PluginRewardInfo> rewardsToRemove,
            IOrder order,
            IEditSession? editSession = null)
        {
            var isEntityRemoved = false;
            var orderItems = order.Items.OfType<IOrderProductItem>();

            foreach (var rewardToRemove in rewardsToRemove)
            {
                var orderItem = orderItems.FirstOrDefault(i =>
                    i.Product.Id == rewardToRemove.Product.Id &&
                    i.Id == rewardToRemove.ItemId);

                if (orderItem is not null)
                {
                    if (editSession is null)
                    {
                        throw new Exception("При удалении подарка класс EditSession был пустым!");
                    }

                    editSession.DeleteOrderItem(order, orderItem);
                    isEntityRemoved = true;
                }
            }

            return isEntityRemoved;
        }

        private List<PluginRewardInfo> GetRewardsInfo(
            IEnumerable<IProduct> products,
            RewardInfo marketingProgramProduct)
        {
            var result = new List<PluginRewardInfo>();
            // словарик: код товара -> строковая регистрозависимая хешсет имен размеров 
            // A reward given by categories alone has no product list and names no sizes.
            var rewardSizesDict = (marketingProgramProduct.ProductInfo.AvailableProducts ?? new List<AvailableProduct>())
                .Where(ap => !string.IsNullOrWhiteSpace(ap.SizeName))
                .GroupBy(ap => ap.Code)
                .ToDictionary(g => g.Key, ps => new HashSet<string>(
                    ps.SelectMany(ap => ap.SizeName.Split(',')).Select(s => s.Trim()),
                    StringComparer.Ordinal)
                );

            // Products without a scale give one entry with no size. Scaled products give one entry
            // per size.
            foreach (var product in products)
            {
                if (product.Scale is null)
                {
                    result.Add(product.MapToRewardInfo(
                        marketingProgramProduct.RewardId,
                        marketingProgramProduct.MarketingCampaignId,
                        marketingProgramProduct.BraratroRmsDiscountId,
                        null));

                    continue;
                }

                // The first lookup of a scale asks the plugin context and caches the answer for
                // later calls.
                if (!_productSizesByScale.TryGetValue(product.Scale, out var productScaleSizes))
                {
                    productScaleSizes = _pluginContextService.GetProductScaleSizes(product.Scale);
                    _productSizesByScale.Add(product.Scale, productScaleSizes);
                }

                // Example: SizeName "S, M" for code 100 keeps only sizes S and M of scale S/M/L. A
                // code absent from the dictionary keeps all sizes. A code whose names match no
                // size yields no entries at all.
                if (rewardSizesDict.TryGetValue(product.Number, out var actualProductSizes))
                {
                    productScaleSizes = productScaleSizes
                        .Where(ps => actualProductSizes.Contains(ps.Name))
                        .ToList();
                }

                foreach (var productSize in productScaleSizes)
                {
                    result.Add(
                        product.MapToRewardInfo(
                            marketingProgramProduct.RewardId,
                            marketingProgramProduct.MarketingCampaignId,
                            marketingProgramProduct.BraratroRmsDiscountId,
                            productSize));
                }
            }

            return result;
        }

        /// <summary>
        /// Uses its own session and submits only if a reward item was actually queued for deletion.
        /// </summary>
        private void RemoveRewardsFromOrder(
            IOrder order,
            OrderCache cachedRecord,
            IOperationService operationService,
            List<PluginRewardInfo> rewardsToRemove)
        {
            var editSession = operationService.CreateEditSession();
            if (RemoveRewards(cachedRecord, order, operationService, rewardsToRemove, editSession))
            {
                operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
            }
        }

        /// <summary>
        /// Deletes the applied discount of each distinct discount id among the removed rewards.
        /// Unknown discount types and types not applied are skipped. It submits once, only if
        /// something was deleted, and logs errors without rethrowing.
        /// </summary>
        private void RemoveRewardDiscounts(
            IOrder order,
            IOperationService operationService,
            List<PluginRewardInfo>? rewardsToRemove)
        {
            if (rewardsToRemove.IsNullOrEmpty())
            {
                return;
            }

            var discountIds = rewardsToRemove!
                .Where(r => r.BraratroRmsDiscountId.HasValue)
                .Select(r => r.BraratroRmsDiscountId!.Value)
                .ToHashSet();

            if (discountIds.Count == 0)
            {
                return;
            }

            try
            {
                // The order is read again so it reflects item deletions submitted just before. If
                // it can no longer be found, nothing happens.
                var actualOrder = operationService.TryGetOrderById(order.Id);
                if (actualOrder is null)
                {
                    return;
                }
                var editSession = operationService.CreateEditSession();
                var discountDeleted = false;

                foreach (var discountId in discountIds)
                {
                    var discountType = operationService.GetDiscountTypeById(discountId);
                    if (discountType is null)
                    {
                        continue;
                    }

                    var appliedDiscount = actualOrder.AppliedDiscounts?
                        .FirstOrDefault(ad =>
                            ad.Discount?.DiscountType is not null &&
                            ad.Discount.DiscountType.Id == discountType.Id);

                    if (appliedDiscount is not null)
                    {
                        editSession.DeleteDiscount(appliedDiscount.Discount, actualOrder);
                        discountDeleted = true;
                    }
                }

                if (discountDeleted)
                {
                    operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"Ошибка при удалении скидок подарочных блюд для заказа: {order.Id}", ex);
            }
        }

        /// <summary>
        /// Matches on ItemId alone, against every order item of any kind. RemoveOrderRewards
        /// additionally requires the product id to match.
        /// </summary>
        private bool HasOrderRewardsToRemove(
            IOrder order,
            List<PluginRewardInfo>? rewardsToRemove)
        {
            return rewardsToRemove is not null &&
                   order.Items.Any(i => rewardsToRemove.Any(r => r.ItemId == i.Id));
        }
    }
}
