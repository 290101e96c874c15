/*
 * Result of one triggered marketing campaign: its discounts, upsells, free product groups, combos,
 * manual conditions and external discount codes. Every collection except AvailableRewards defaults
 * to an empty array, so a reader can loop over it without a null check.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    ///     Результат отработки акции программы лояльности.
    /// </summary>
    public sealed class MarketingCampaignResult
    {
        /// <example>d39afe5e-82e3-478c-8136-780312102f05</example>
        public Guid MarketingCampaignId { get; set; }

        public Guid? MarketingCampaignRmsDiscountId { get; set; }

        /// <example>Скидка на ребра ягнёнка</example>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Returns the same collection as Discounts, so both names read one list.
        /// </summary>
        [Obsolete]
        public IReadOnlyCollection<LoyaltyOperation> Operations => Discounts;

        /// <summary>
        /// Empty by default; setting it also changes what Operations returns.
        /// </summary>
        public IReadOnlyCollection<LoyaltyOperation> Discounts { get; set; } = Array.Empty<LoyaltyOperation>();

        public IReadOnlyCollection<Upsale> Upsales { get; set; } = Array.Empty<Upsale>();

        public IReadOnlyCollection<FreeProductsGroup> FreeProducts { get; set; } = Array.Empty<FreeProductsGroup>();

        public IReadOnlyCollection<ComboSpecification> Combos { get; set; } = Array.Empty<ComboSpecification>();

        public IReadOnlyCollection<AvailableCombo> AvailableCombos { get; set; } = Array.Empty<AvailableCombo>();

        public IReadOnlyCollection<ManualCondition> ManualConditions { get; set; } = Array.Empty<ManualCondition>();

        /// <example>true</example>
        public bool NeedActivateCertificate { get; set; }

        /// <summary>
        ///     Код внешней скидки.
        /// </summary>
        public IReadOnlyCollection<string> ExternalDiscountCodes { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Has no default and may be null, unlike the other collections, so readers must check it
        /// first.
        /// </summary>
        public IReadOnlyCollection<AvailableRewardDto>? AvailableRewards { get; set; }
    }
}
