using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Информация о награде
    /// </summary>
    public sealed class PluginRewardInfo : IEquatable<PluginRewardInfo>
    {
        /// <summary>
        /// Id Награды
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Id Акции по которой начислена награда
        /// </summary>
        public Guid MarketingCampaignId { get; set; }

        /// <summary>
        /// Id Скидки в BraratroRms по которой предоставляется Награда
        /// </summary>
        public Guid? BraratroRmsDiscountId { get; set; }

        /// <summary>
        /// Id награды
        /// </summary>
        public Guid? ItemId { get; set; }

        /// <summary>
        /// Номенклатура по которой предоставляется Награда
        /// </summary>
        public RewardProductInfo Product { get; set; }

        /// <summary>
        /// Название размера предоставляемой награды
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Показывает, отменено ли была скидка
        /// </summary>
        public bool ShouldDelete { get; set; }

        /// <summary>
        /// Название награды и размера продукта
        /// </summary>
        public string DisplayName => $"{Name} " + $"{Product.ProductSize?.Name}";

        /// <summary>
        /// Equality uses only DisplayName (ordinal) and the campaign. Two rewards with different Id
        /// values but the same name, size and campaign are equal.
        /// </summary>
        public bool Equals(PluginRewardInfo other)
        {
            if (other == null) return false;
            // DisplayName reads Product.ProductSize, so Product must not be null on either side.
            return string.Equals(other.DisplayName, DisplayName, StringComparison.Ordinal) &&
                   other.MarketingCampaignId == MarketingCampaignId;
        }

        /// <summary>
        /// Hashes what Equals compares. DisplayName dereferences Product, so it throws when Product
        /// is null.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(DisplayName, MarketingCampaignId);
        }
    }
}
