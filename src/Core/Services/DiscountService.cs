/*
 * Reconciles the loyalty discounts computed for an order with those the plugin applied earlier,
 * and writes the difference into the order through an edit session. GetDiscountActions compares
 * the cached AppliedDiscounts with the active list by BraratroRmsDiscountId and splits them into
 * remove, add and update sets. ApplyDiscounts opens a session only when at least one set is
 * non-empty. It stages deletions, then additions, then per-item changes, submits them once, and
 * rewrites the cache through IStorage. The OrderCache record is shared state: its AppliedDiscounts
 * and LoyaltyDiscountTypeIds decide later actions and are changed after every run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Editors;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Core.Services
{
    /// <summary>
    /// Сервис для работы со скидками
    /// </summary>
    public sealed class DiscountService : IDiscountService
    {
        private readonly IStorage _storage;
        private readonly IPluginLogger _logger;
        
        /// <summary>
        /// A single instance kept for the life of the service, so every empty-input call returns
        /// this same dictionary object.
        /// </summary>
        private readonly Dictionary<Guid, decimal> _emptyDiscounts = new Dictionary<Guid, decimal>();

        public DiscountService(IStorage storage, IPluginLogger logger)
        {
            _storage = storage;
            _logger = logger;
        }

        /// <summary>
        /// Группирует примененные товары по ключу скидки и суммирует их цены
        /// </summary>
        /// <param name="appliedRewards">Примененные товары</param>
        /// <returns>Словарь, где Key - идентификатор типа скидки, Value - сумма цен всех товаров бонусной программы</returns>
        public Dictionary<Guid, decimal> GetDiscountSumsByDiscountId(List<PluginRewardInfo> appliedRewards)
        {
            if (appliedRewards.IsNullOrEmpty())
            {
                return _emptyDiscounts;
            }

            // Rewards without a discount id are dropped; the rest are summed per id, e.g. prices
            // 100 and 50 under id A and 30 under id B give {A: 150, B: 30}.
            return appliedRewards
                .Where(g => g.BraratroRmsDiscountId.HasValue)
                .GroupBy(g => g.BraratroRmsDiscountId)
                .ToDictionary(g => g.Key!.Value, g => g.Sum(gi => gi.Product.Price));
        }

        public DiscountActions GetDiscountActions(OrderCache cachedRecord, List<DiscountInfo> activeDiscounts)
        {
            // A null active list counts as empty, so every cached loyalty discount becomes a
            // removal.
            activeDiscounts ??= new List<DiscountInfo>();
            var previouslyApplied = cachedRecord?.AppliedDiscounts;

            // With no cache history, every active discount is an addition, even one whose type is
            // already in the order; AddDiscountsToOrder skips those types later.
            if (previouslyApplied.IsNullOrEmpty())
            {
                return new DiscountActions
                {
                    DiscountsToRemove = new List<DiscountInfo>(),
                    DiscountsToAdd = activeDiscounts,
                    DiscountsToUpdate = new List<DiscountInfo>()
                };
            }
            
            _logger.LogInformation($"Расчет скидок для заказа: {cachedRecord.OrderInfo.OrderId}, " +
                                   "список идентификаторов скидок: " +
                                   $"{string.Join(" ,", activeDiscounts.Select(r => r.BraratroRmsDiscountId))}");

            // Only cached entries whose type id is recorded in LoyaltyDiscountTypeIds can be
            // removed; other cached entries stay even when no longer active.
            var toRemove = previouslyApplied
                .Where(ag => cachedRecord.LoyaltyDiscountTypeIds.Contains(ag.BraratroRmsDiscountId) &&
                             !activeDiscounts.Any(a => a.BraratroRmsDiscountId == ag.BraratroRmsDiscountId))
                .ToList();

            var toAdd = activeDiscounts
                .Where(a => !previouslyApplied.Any(ag => ag.BraratroRmsDiscountId == a.BraratroRmsDiscountId))
                .ToList();

            // An id present on both sides becomes an update only when DiscountInfo.Equals reports
            // a difference, so what counts as a change depends on that type's equality.
            var toUpdate = activeDiscounts
                .Where(a => previouslyApplied.Any(ag => ag.BraratroRmsDiscountId == a.BraratroRmsDiscountId && !ag.Equals(a)))
                .ToList();

            return new DiscountActions
            {
                DiscountsToRemove = toRemove,
                DiscountsToAdd = toAdd,
                DiscountsToUpdate = toUpdate
            };
        }

        public bool ApplyDiscounts(
            IOrder order,
            OrderCache cachedRecord,
            IOperationService operationService,
            DiscountActions discountActions)
        {
            // Captured before submitting, so the catch block in SubmitDiscountChanges can put this
            // list back.
            var previouslyApplied = cachedRecord.AppliedDiscounts;

            var hasChanges = !discountActions.DiscountsToRemove.IsNullOrEmpty() ||
                             !discountActions.DiscountsToAdd.IsNullOrEmpty() ||
                             !discountActions.DiscountsToUpdate.IsNullOrEmpty();

            // Short-circuits, so with all three sets empty no edit session is created and false is
            // returned.
            return hasChanges &&
                   SubmitDiscountChanges(
                       order,
                       operationService,
                       cachedRecord,
                       previouslyApplied,
                       discountActions.DiscountsToRemove,
                       discountActions.DiscountsToAdd,
                       discountActions.DiscountsToUpdate);
        }

        /// <summary>
        /// Считает скидки для заказа, при необходимости выполняет их в заказе, и сохраняет их в кэше.
        /// </summary>
        private bool SubmitDiscountChanges(
            IOrder order,
            IOperationService operationService,
            OrderCache cachedRecord,
            List<DiscountInfo> previouslyApplied,
            List<DiscountInfo> discountsToRemove,
            List<DiscountInfo> discountsToAdd,
            List<DiscountInfo> discountsToUpdate)
        {
            // The order is re-read by id after the session is created, so staged edits and the
            // stored snapshot use the current order, not the caller's instance.
            var editSession = operationService.CreateEditSession();
            order = operationService.GetOrderById(order.Id);

            try
            {
                var hasChangesToSubmit = false;

                // Removals, additions and updates are staged in one session and sent together by a
                // single SubmitChanges call.
                if (discountsToRemove.Count > 0)
                {
                    hasChangesToSubmit = RemoveDiscounts(discountsToRemove, order, operationService, editSession);
                }

                if (discountsToAdd.Count > 0)
                {
                    // The |= keeps an earlier true result when a later step stages nothing.
                    hasChangesToSubmit |= AddDiscountsToOrder(discountsToAdd, order, operationService, editSession);
                }

                if (discountsToUpdate.Count > 0)
                {
                    hasChangesToSubmit |= UpdateDiscountsInOrder(discountsToUpdate, order, operationService, editSession);
                }
                
                if (hasChangesToSubmit)
                {
                    operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
                    // Re-read after submit so storage saves the order as it is once the changes
                    // are applied.
                    var updatedOrder = operationService.GetOrderById(order.Id);
                    UpdateCacheAfterSuccess(cachedRecord, previouslyApplied, discountsToRemove, 
                        discountsToAdd, discountsToUpdate, updatedOrder);
                }
                else
                {
                    // Nothing was staged, for example because every sum was zero or no removed
                    // type was in the order. The cache still drops the removed entries, but
                    // additions and updates are not recorded, so GetDiscountActions will report
                    // them again next time.
                    UpdateCacheAfterSuccess(cachedRecord, previouslyApplied, discountsToRemove, new(), new(), order);   
                }
                
                return hasChangesToSubmit;
            }
            catch (Exception ex)
            {
                // Reached for an unknown discount type, a failed submit, or a storage failure; the
                // message lists only the ids being added or updated.
                var message = $"Не удалось обработать скидки для заказа: {order.Id} " +
                              "список идентификаторов скидок: " +
                              $"{string.Join(" ,", discountsToAdd.Concat(discountsToUpdate).Select(r => r.BraratroRmsDiscountId))}";
                _logger.LogError(message, ex);
                
                // Restores the list held before this run, saves it with the order read at the
                // start, and rethrows so the caller sees the failure.
                cachedRecord.AppliedDiscounts = previouslyApplied;
                _storage.UpdateData(cachedRecord, order);
                
                throw;
            }
        }   
        
        private void UpdateCacheAfterSuccess(
            OrderCache cachedRecord,
            List<DiscountInfo> previouslyApplied,
            List<DiscountInfo> discountsToRemove,
            List<DiscountInfo> discountsToAdd,
            List<DiscountInfo> discountsToUpdate,
            IOrder order)
        {
            // Removed and updated entries are dropped by id, then added and updated entries are
            // appended. E.g. previous {A, B, C}, remove {A}, update {B'}, add {D} gives {C, D,
            // B'}.
            cachedRecord.AppliedDiscounts = (previouslyApplied ?? new List<DiscountInfo>())
                .Where(d => !discountsToRemove.Any(dr => dr.BraratroRmsDiscountId == d.BraratroRmsDiscountId))
                .Where(d => !discountsToUpdate.Any(du => du.BraratroRmsDiscountId == d.BraratroRmsDiscountId))
                .Concat(discountsToAdd)
                .Concat(discountsToUpdate)
                .ToList();

            // Records these types as loyalty discounts, which makes them eligible for removal in
            // GetDiscountActions and RemoveUnavailableDiscounts. After a submit this includes
            // additions that were skipped for a zero sum.
            foreach (var discount in discountsToAdd.Concat(discountsToUpdate))
            {
                cachedRecord.LoyaltyDiscountTypeIds.Add(discount.BraratroRmsDiscountId);
            }

            _storage.UpdateData(cachedRecord, order);
        }

        /// <summary>
        /// Убирает скидки, которые были удалены «снаружи» RMS, из кэша плагина.
        ///
        /// Такое может произойти, например, когда администратор или кассир проводят оплату бонусами
        /// или начисляют скидку вручную из приложения braratroFront.
        ///
        /// Это необходимо, чтобы при последующих расчетах плагин не пытался удалять или обновлять
        /// скидки, которые уже не существуют в заказе.
        /// </summary>
        public void RemoveUnavailableDiscounts(IOrder order, OrderCache cachedRecord)
        {
            if (cachedRecord.AppliedDiscounts.IsNullOrEmpty())
            {
                return;
            }

            // A cached loyalty discount counts as removed externally when no discount of its type
            // remains applied in the order.
            var removedExternally = cachedRecord.AppliedDiscounts
                .Where(d => cachedRecord.LoyaltyDiscountTypeIds.Contains(d.BraratroRmsDiscountId) &&
                            !order.AppliedDiscounts.Any(ad => ad.Discount.DiscountType.Id == d.BraratroRmsDiscountId))
                .ToList();

            if (removedExternally.IsNullOrEmpty())
            {
                return;
            }

            _logger.LogInformation(
                $"Detected {removedExternally.Count} loyalty discount(s) removed externally " +
                $"from order [{order.Id}]: {string.Join(", ", removedExternally.Select(d => d.BraratroRmsDiscountId))}");

            // Only AppliedDiscounts is filtered; LoyaltyDiscountTypeIds keeps these type ids.
            cachedRecord.AppliedDiscounts = cachedRecord.AppliedDiscounts
                .Where(d => removedExternally.Any(r => r.BraratroRmsDiscountId == d.BraratroRmsDiscountId) == false)
                .ToList();

            _storage.UpdateData(cachedRecord, order);
        }

        /// <summary>
        /// Полностью убирает все примененные скидки заказа 
        /// </summary>
        public void RemoveAppliedDiscounts(OrderCache cachedRecord, IOrder order, IOperationService operationService)
        {
            // Removes every cached entry, not only those listed in LoyaltyDiscountTypeIds.
            if (cachedRecord.AppliedDiscounts.IsNullOrEmpty())
            {
                return;
            }

            try
            {
                var editSession = operationService.CreateEditSession();

                var hasChanges = RemoveDiscounts(cachedRecord.AppliedDiscounts, order, operationService, editSession);
                if (hasChanges)
                {
                    // Submits only when a matching discount was found in the order. Otherwise the
                    // session is left unsubmitted, but the cache is still cleared below.
                    operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
                }

                // Set to null rather than an empty list; the IsNullOrEmpty checks in this class
                // treat both the same.
                cachedRecord.AppliedDiscounts = null;
                _storage.UpdateData(cachedRecord, order);
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, unlike SubmitDiscountChanges. Because the cache
                // is cleared only after removal succeeds, a failure leaves it unchanged.
                _logger.LogError("Ошибка при удалении скидок лояльности гостя", ex);
            }
        }

        private bool RemoveDiscounts(
            List<DiscountInfo> discountsToRemove,
            IOrder order,
            IOperationService operationService,
            IEditSession editSession)
        {
            var hasChangesToSubmit = false;

            foreach (var discount in discountsToRemove)
            {
                // A type id unknown to the operation service throws and aborts the whole batch,
                // including discounts already staged in this session.
                var discountType = operationService.TryGetDiscountTypeById(discount.BraratroRmsDiscountId);

                if (discountType == null)
                {
                    throw new Exception($"Discount type with id: {discount.BraratroRmsDiscountId} was not found");
                }

                // Only the first applied discount of this type is deleted. A type no longer in the
                // order is skipped silently and does not set the flag.
                var appliedDiscountItem = order.AppliedDiscounts
                    .FirstOrDefault(ad => ad.Discount.DiscountType.Id == discountType.Id);
                
                if (appliedDiscountItem != null)
                {
                    editSession.DeleteDiscount(appliedDiscountItem.Discount, order);
                    hasChangesToSubmit = true;
                }
            }

            return hasChangesToSubmit;
        }

        private bool AddDiscountsToOrder(
            List<DiscountInfo> discountsToAdd,
            IOrder order,
            IOperationService operationService,
            IEditSession editSession)
        {
            var hasChanges = false;
            // Built once from the order snapshot; types added during this loop are not put into
            // the set.
            var appliedDiscountTypeIds = new HashSet<Guid>(
                order.AppliedDiscounts.Where(d => d.Discount?.DiscountType != null)
                    .Select(d => d.Discount.DiscountType.Id));

            foreach (var discount in discountsToAdd)
            {
                // Zero or negative totals are never staged. If other changes are submitted, the
                // discount still enters the cache through UpdateCacheAfterSuccess.
                if (discount.TotalSum <= 0)
                {
                    _logger.LogInformation(
                        $"Скидка {discount.BraratroRmsDiscountId} имеет нулевую сумму и не будет применена к заказу [{order.Id}].");
                    continue;
                }

                // Guards against adding a type twice, which matters when GetDiscountActions had no
                // cache and sent every active discount as an addition.
                if (appliedDiscountTypeIds.Contains(discount.BraratroRmsDiscountId))
                {
                    _logger.LogInformation(
                        $"Скидка {discount.BraratroRmsDiscountId} уже применена в заказе [{order.Id}], пропуск.");
                    continue;
                }

                var discountType = operationService.TryGetDiscountTypeById(discount.BraratroRmsDiscountId);

                if (discountType == null)
                {
                    throw new Exception($"Discount type with id: {discount.BraratroRmsDiscountId} was not found");
                }

                // Per-item pairs keep only positive sums, so items with a zero share receive no
                // selective amount.
                var itemDiscountSums = discount.Discounts
                    .Select(d => (d.OrderItemId, d.DiscountSum))
                    .Where(d => d.DiscountSum > 0)
                    .ToList();

                // The discount is first added with its total sum, then the per-item sums for that
                // type are passed in the same session.
                editSession.AddFlexibleSumDiscount(discount.TotalSum, discountType, order);
                editSession.ChangeSelectiveDiscount(
                    itemDiscountSums,
                    order,
                    discountType);
                
                hasChanges = true;
            }
            
            return hasChanges;
        }

        private bool UpdateDiscountsInOrder(
            List<DiscountInfo> discountsToUpdate,
            IOrder order,
            IOperationService operationService,
            IEditSession editSession)
        {
            var hasChanges = false;
            
            // Decides per discount whether the type still exists in the order or must be re-added,
            // for example after an external removal.
            var appliedDiscountTypeIds = new HashSet<Guid>(
                order.AppliedDiscounts.Where(d => d.Discount?.DiscountType != null)
                    .Select(d => d.Discount.DiscountType.Id));

            foreach (var discount in discountsToUpdate)
            {
                // Same zero-sum rule as additions. UpdateCacheAfterSuccess still records the new
                // value when anything else was submitted.
                if (discount.TotalSum <= 0)
                {
                    _logger.LogInformation(
                        $"Скидка {discount.BraratroRmsDiscountId} имеет нулевую сумму и не будет применена к заказу [{order.Id}].");
                    continue;
                }

                var discountType = operationService.TryGetDiscountTypeById(discount.BraratroRmsDiscountId);

                if (discountType == null)
                {
                    throw new Exception($"Discount type with id: {discount.BraratroRmsDiscountId} was not found");
                }

                var itemDiscountSums = discount.Discounts
                    .Select(d => (d.OrderItemId, d.DiscountSum))
                    .Where(d => d.DiscountSum > 0)
                    .ToList();

                // When the type is already applied, only the per-item sums are sent again; the
                // total is not re-set through AddFlexibleSumDiscount.
                if (appliedDiscountTypeIds.Contains(discount.BraratroRmsDiscountId))
                {
                    editSession.ChangeSelectiveDiscount(
                        itemDiscountSums,
                        order,
                        discountType);
                }
                else
                {
                    // The type is missing from the order, so it is added with its total first,
                    // exactly as in AddDiscountsToOrder.
                    editSession.AddFlexibleSumDiscount(discount.TotalSum, discountType, order);
                    editSession.ChangeSelectiveDiscount(
                        itemDiscountSums,
                        order,
                        discountType);
                }
                
                hasChanges = true;
            }

            return hasChanges;
        }
    }
}
