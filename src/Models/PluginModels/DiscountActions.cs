using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// What must change in the order's discounts to match the loyalty result.
    /// </summary>
    public sealed class DiscountActions
    {
        public List<DiscountInfo> DiscountsToRemove { get; set; }
        public List<DiscountInfo> DiscountsToAdd { get; set; }
        public List<DiscountInfo> DiscountsToUpdate { get; set; }
    }
}
