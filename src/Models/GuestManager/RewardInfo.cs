/*
 * A guest's reward: its campaign, description, progress toward it, eligible products and
 * categories, and count.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class RewardInfo
    {
        public Guid RewardId { get; set; }
        public Guid MarketingCampaignId { get; set; }
        public string MarketingCampaignName { get; set; } = null!;
        /// <summary>
        /// Nullable, so a reward can come without an RMS discount id.
        /// </summary>
        public Guid? BraratroRmsDiscountId { get; set; }
        public string Description { get; set; } = null!;
        public Progress Progress { get; set; } = null!;
        public ProductInfo ProductInfo { get; set; } = null!;
        public int Count { get; set; }
    }
}
