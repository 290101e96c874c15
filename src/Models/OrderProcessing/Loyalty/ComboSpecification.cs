/*
 * Describes a combo offered by a loyalty action: its sizes, optional category, price change, and
 * groups of products that a guest picks from. Each group lists products, and each product carries
 * forbidden modifier codes, its own price amount and a map from product size to combo size with a
 * price. Reading goes from the combo, through a group, to a product, then to its size map entries.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class ComboSpecification
    {
        public Guid SourceActionId { get; set; }

        public IReadOnlyCollection<string> ComboSizes { get; set; } = null!;

        /// <summary>
        /// Null when the combo has no category.
        /// </summary>
        public Guid? CategoryId { get; set; }

        public string Name { get; set; } = null!;

        public ComboPriceModificationType PriceModificationType { get; set; }

        /// <summary>
        /// Read together with PriceModificationType, which says how this number changes the combo
        /// price.
        /// </summary>
        public decimal PriceModification { get; set; }

        public IReadOnlyCollection<ComboGroup> Groups { get; set; } = null!;

        public string Code { get; set; } = null!;

        public class ComboGroup
        {
            public Guid Id { get; set; }

            public string Name { get; set; } = null!;

            public IReadOnlyCollection<ComboProduct> Products { get; set; } = null!;
        }

        public class ComboProduct
        {
            public string Code { get; set; } = null!;

            public string Size { get; set; } = null!;

            /// <summary>
            /// Codes of modifiers that may not be added to this product when it is in the combo.
            /// </summary>
            public IReadOnlyCollection<string> ForbiddenModifiersCodes { get; set; } = null!;

            public decimal PriceModificationAmount { get; set; }

            public IReadOnlyCollection<ComboSizeMapItem> SizeMap { get; set; } = null!;
        }

        /// <summary>
        /// Links one product size to one combo size and gives the price at that pairing.
        /// </summary>
        public class ComboSizeMapItem
        {
            public string ProductSize { get; set; } = null!;

            public string ComboSize { get; set; } = null!;

            public decimal Price { get; set; }
        }
    }
}
