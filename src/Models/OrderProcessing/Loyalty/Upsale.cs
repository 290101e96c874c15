using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    /// An upsell suggestion from one loyalty action: the text to show and the codes of the products
    /// it suggests.
    /// </summary>
    public sealed class Upsale
    {
        public Guid SourceActionId { get; set; }

        public string SuggestionText { get; set; } = null!;

        public IReadOnlyCollection<string> ProductCodes { get; set; } = null!;
    }
}
