/*
 * A product that a reward may apply to, with value equality over its four string fields.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class AvailableProduct : IEquatable<AvailableProduct>
    {
        public string SystemName { get; set; } = null!;
        public string DisplayName { get; set; } = null!;
        public string Code { get; set; } = null!;
        public string SizeName { get; set; } = null!;

        /// <summary>
        /// Equal only when all four fields match by ordinal, case-sensitive comparison, so "Tea"
        /// and "tea" differ; expects other to be non-null.
        /// </summary>
        public bool Equals(AvailableProduct other)
        {
            return string.Equals(SystemName, other.SystemName, StringComparison.Ordinal) &&
                string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal) &&
                string.Equals(Code, other.Code, StringComparison.Ordinal) &&
                string.Equals(SizeName, other.SizeName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Combines the same four fields that Equals compares, so equal products give equal hashes
        /// and work as dictionary or set keys.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(SystemName, DisplayName, Code, SizeName);
        }
    }
}
