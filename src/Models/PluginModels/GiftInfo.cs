/*
 * Describes one gift product tied to a marketing campaign, with identity defined by Id alone.
 */
using Resto.Front.Api.Data.Assortment;
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels;
public sealed class GiftInfo
{
    public Guid Id { get; set; }
    public Guid MarketingCampaignId { get; set; }
    public Guid? BraratroRmsDiscountId { get; set; }
    public IProduct Product { get; set; }
    public string Name { get; set; }

    public override bool Equals(object obj)
    {
        if (obj is not GiftInfo other)
        {
            return false;
        }

        // Product, Name and the campaign ids are ignored, so two gifts with the same Id but
        // different products compare equal.
        return other.Id == Id;
    }

    public override int GetHashCode()
    {
        // Hashes Id alone, as Equals compares it alone.
        return Id.GetHashCode();
    }
}
