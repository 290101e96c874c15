using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Per-order cache of the guest, the order, rewards and discounts. GuestInfo and OrderInfo may
    /// be null until set.
    /// </summary>
    public sealed class OrderCache
    {
        public GuestInfo GuestInfo { get; set; }

        public OrderInfo OrderInfo { get; set; }

        public List<PluginRewardInfo> AppliedRewards { get; set; }

        public List<PluginRewardInfo> RewardsToAdd { get; set; }

        public List<DiscountInfo> AppliedDiscounts { get; set; }

        public List<DiscountInfo> DeferredDiscounts { get; set; }

        /// <summary>
        /// Initialised here so callers can add ids without a null check, even on a freshly created
        /// cache.
        /// </summary>
        public HashSet<Guid> LoyaltyDiscountTypeIds { get; set; } = new HashSet<Guid>();

        public DateTimeOffset? ClosedAt { get; set; }

        /// <summary>
        /// OrderInfo must be set first; unlike the other getters this one has no null-conditional
        /// access.
        /// </summary>
        public Guid GetOrderId()
        {
            return OrderInfo.OrderId;
        }

        /// <summary>
        /// Returns null when OrderInfo is not set. Otherwise it returns the stored Guid, which may
        /// be Guid.Empty.
        /// </summary>
        public Guid? GetDeliveryId()
        {
            return OrderInfo?.DeliveryId;
        }

        public Guid? GetGuestId()
        {
            return GuestInfo?.GuestId;
        }
        
        /// <summary>
        /// Like GetOrderId, this requires OrderInfo to be set.
        /// </summary>
        public Guid GetTransactionId()
        {
            return OrderInfo.TransactionId;
        }

        /// <summary>
        /// Обновляет кэшированные награды на основе актуальных данных с лояльности с сохранением удачно примененных в заказ наград
        /// </summary>
        /// <param name="guestRewards">Актуальные награды с лояльности</param>
        public void UpdateGuestRewards(List<Models.GuestManager.RewardInfo> guestRewards)
        {
            // A null list means there is no fresh data, so the cached rewards stay untouched. An
            // empty list is not skipped and ends up clearing the rewards.
            if (guestRewards == null || GuestInfo == null)
                return;

            // Если в заказе не было наград - просто заменяем
            if (GuestInfo.Rewards.IsNullOrEmpty())
            {
                // The cache takes the caller's list instance, not a copy.
                GuestInfo.Rewards = guestRewards;
                return;
            }

            // Создаем словарь actual наград по BraratroRmsDiscountId
            var actualRewardsByDiscountId = guestRewards.ToDictionary(r => r.BraratroRmsDiscountId, r => r);

            // Создаем словарь applied наград по BraratroRmsDiscountId
            var appliedRewardsByDiscountId = GuestInfo.Rewards.ToDictionary(r => r.BraratroRmsDiscountId, r => r);

            // Обновляем applied награды, где совпадает BraratroRmsDiscountId, но отличается RewardId
            foreach (var appliedReward in GuestInfo.Rewards)
            {
                // BraratroRmsDiscountId values must be distinct and non-null in both lists, or the
                // ToDictionary calls above throw.
                if (actualRewardsByDiscountId.TryGetValue(appliedReward.BraratroRmsDiscountId, out var actualReward))
                {
                    // Обновляем RewardId, если он изменился
                    appliedReward.RewardId = actualReward.RewardId;
                }
            }

            var existingCampaignIds = GuestInfo.Rewards.IsNullOrEmpty()
                ? new HashSet<Guid>()
                : new HashSet<Guid>(GuestInfo.Rewards.Select(r => r.MarketingCampaignId));

            // Rewards are added by campaign. A fresh reward whose campaign is already cached is
            // not added, even if its discount id differs.
            var missingRewards = guestRewards
                .Where(r => !existingCampaignIds.Contains(r.MarketingCampaignId))
                .ToList();

            GuestInfo.Rewards.AddRange(missingRewards);
            
            // Drops cached rewards whose campaign is gone from the fresh list. Example: cached
            // campaigns {A,B} and fresh {B,C} give {B,C}, where B keeps its cached object with the
            // updated RewardId.
            GuestInfo.Rewards = GuestInfo.Rewards.Where(r => guestRewards.Any(gr => gr.MarketingCampaignId == r.MarketingCampaignId)).ToList();
        }
    }
}
