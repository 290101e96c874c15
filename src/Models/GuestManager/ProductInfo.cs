/*
 * Products and product categories that a reward can be used with; both lists start as null.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class ProductInfo
    {
        public List<AvailableProduct> AvailableProducts { get; set; } = null!;
        public List<AvailableProductCategory> AvailableProductCategories { get; set; } = null!;
    }
}
