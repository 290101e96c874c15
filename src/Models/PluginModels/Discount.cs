/*
 * A discount line compared by value: two lines are equal when order item id, discount sum and
 * amount all match, and the hash uses the same three.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// One discount line of a campaign, for one order item.
    /// </summary>
    public sealed class Discount : IEquatable<Discount>
    {
        public Guid OrderItemId { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal Amount { get; set; }

        /// <summary>
        /// Decimals compare by value, so 5.0m and 5.00m match and hash alike.
        /// </summary>
        public bool Equals(Discount other) =>
            other != null && OrderItemId == other.OrderItemId && DiscountSum == other.DiscountSum &&
            Amount == other.Amount;

        public override bool Equals(object obj) => Equals(obj as Discount);

        public override int GetHashCode() => HashCode.Combine(OrderItemId, DiscountSum, Amount);
    }
}
