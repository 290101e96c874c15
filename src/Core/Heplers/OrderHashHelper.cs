using Resto.Front.Api.Data.Orders;
using System;
using System.Linq;

namespace Resto.Front.Api.FenviLix.Core.Heplers
{
    /// <summary>
    /// Order Hash Helper
    /// </summary>
    public static class OrderHashHelper
    {
        /// <summary>
        /// Gets the unique identifier for the current order.
        /// </summary>
        public static int GetOrderHash(IOrder order)
        {
            // Changes in sums, item count, status or first customer give a different value.
            // HashCode.Combine seeds per process, so the value is only comparable within one run
            // and may collide for different orders.
            return HashCode.Combine(
                order.FullSum,
                order.Items.Count,
                order.ResultSum,
                order.Status,
                order.CustomerIds.FirstOrDefault());
        }
    }
}
