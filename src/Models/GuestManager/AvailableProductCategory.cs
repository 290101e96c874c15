/*
 * A product category that a reward may apply to, with value equality over its system and display
 * names.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class AvailableProductCategory : IEquatable<AvailableProductCategory>
    {
        public string SystemName { get; set; } = null!;
        public string DisplayName { get; set; } = null!;

        /// <summary>
        /// Both names must match exactly by ordinal comparison; expects other to be non-null.
        /// </summary>
        public bool Equals(AvailableProductCategory other)
        {
            return string.Equals(SystemName, other.SystemName, StringComparison.Ordinal) &&
                string.Equals(DisplayName, other.DisplayName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, keeping equal categories in the same
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(SystemName, DisplayName);
        }
    }
}
