/*
 * A reward available to an order: eligible products by code and size, category names, a flag for
 * modifiers, and how many such rewards can be used.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class AvailableRewardDto
    {
        public Guid Id { get; set; }

        public IReadOnlyCollection<AvailableRewardProductDto> Products { get; set; } = null!;

        public IReadOnlyCollection<string> Categories { get; set; } = null!;

        public bool IncludeModifiers { get; set; }

        public int AvailableRewardsCount { get; set; }
    }

    /// <summary>
    /// Names one product by code plus size, so the same code can appear once for each size.
    /// </summary>
    public sealed class AvailableRewardProductDto
    {
        public string Code { get; set; } = null!;

        public string Size { get; set; } = null!;
    }
}
