/*
 * A plain data holder for one marketing campaign's loyalty calculation result, grouping discounts,
 * upsales, free products, combos and manual conditions. Every property is freely settable and
 * nothing is validated.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
public sealed class LoyaltyProgramResult
{
    public Guid MarketingCampaignId { get; set; }

    public string Name { get; set; }

    /// <summary>
    /// Operations has no storage of its own. It reads Discounts, so it returns null while Discounts
    /// is null.
    /// </summary>
    [Obsolete]
    public IReadOnlyCollection<LoyaltyOperation> Operations => Discounts;

    public IReadOnlyCollection<LoyaltyOperation> Discounts { get; set; }

    public IReadOnlyCollection<Upsale> Upsales { get; set; }

    public IReadOnlyCollection<FreeProductsGroup> FreeProducts { get; set; }

    public IReadOnlyCollection<ComboSpecification> Combos { get; set; }

    public IReadOnlyCollection<AvailableCombo> AvailableCombos { get; set; }

    public IReadOnlyCollection<ManualCondition> ManualConditions { get; set; }

    public bool NeedActivateCertificate { get; set; }

    public IReadOnlyCollection<string> ExternalDiscountCodes { get; set; }
}
