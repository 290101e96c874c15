/*
 * Returns the parts of a compound order item as a list: the primary component first, then the
 * secondary one only when set, giving one or two entries.
 */
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.FenviLix.Extensions
{
    internal static class OrderCompoundItemExtension
    {
        public static IReadOnlyList<IOrderCompoundItemComponent> GetComponents(this IOrderCompoundItem compoundItem)
        {
            var components = new List<IOrderCompoundItemComponent>
            {
                compoundItem.PrimaryComponent
            };
            
            // Only the secondary is null-checked; the primary is added as returned.
            if (compoundItem.SecondaryComponent != null)
            {
                components.Add(compoundItem.SecondaryComponent);
            }

            return components;
        }
    }
}
