using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Discount lines of one campaign, tied to one RMS discount type. Equal when the discount type
    /// and all lines are equal, so a copy read back from the cache compares equal.
    /// </summary>
    public sealed class DiscountInfo : IEquatable<DiscountInfo>
    {
        public Guid BraratroRmsDiscountId { get; set; }
        public List<Discount> Discounts { get; set; }

        public decimal TotalSum => Discounts?.Sum(d => d.DiscountSum) ?? 0;

        public bool Equals(DiscountInfo other) =>
            other != null && BraratroRmsDiscountId == other.BraratroRmsDiscountId &&
            (Discounts ?? new List<Discount>()).SequenceEqual(other.Discounts ?? new List<Discount>());

        public override bool Equals(object obj) => Equals(obj as DiscountInfo);

        public override int GetHashCode() => BraratroRmsDiscountId.GetHashCode();
    }
}
