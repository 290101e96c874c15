/*
 * Maps a delivery order's front-end status onto the extended DhDeliveryStatus, splitting New into
 * Created or CookingStarted by the cooking state of the order's items. GetExtendedDeliveryStatus
 * is the only public entry point; both private helpers skip deleted items before testing item
 * statuses.
 */
using System;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Extensions
{
    public static class DeliveryOrderExtension
    {
        public static DhDeliveryStatus GetExtendedDeliveryStatus(this IDeliveryOrder delivery)
        {
            switch (delivery.DeliveryStatus)
            {
                case DeliveryStatus.Unconfirmed:
                    return DhDeliveryStatus.Unconfirmed;
                case DeliveryStatus.New:
                {
                    // A New delivery counts as cooking started once any live item is cooking or
                    // printed, or once every live item is served or cooked; for example, one
                    // CookingStarted item plus one deleted item gives CookingStarted.
                    if (delivery.AnyItemStartedCooking() || delivery.CookingCompleted())
                        return DhDeliveryStatus.CookingStarted;
                    return DhDeliveryStatus.Created;

                }
                case DeliveryStatus.Waiting:
                    return DhDeliveryStatus.Pending;
                case DeliveryStatus.OnWay:
                    return DhDeliveryStatus.OnTheWay;
                case DeliveryStatus.Delivered:
                    return DhDeliveryStatus.Delivered;
                case DeliveryStatus.Closed:
                    return DhDeliveryStatus.Closed;
                case DeliveryStatus.Cancelled:
                    return DhDeliveryStatus.Cancelled;
                default:
                    // Any status value not mapped above throws, with the value in the message.
                    throw new NotSupportedException("Unexpected delivery status: " + delivery.DeliveryStatus);
            }
        }

        private static bool CookingCompleted(this IDeliveryOrder delivery)
        {
            if (delivery == null)
                return false;

            var notDeletedProducts = delivery.Items.Where(product => !product.Deleted);

            // All is true for an empty sequence, so a New delivery with no items, or with only
            // deleted items, maps to CookingStarted rather than Created.
            return notDeletedProducts
                .All(product => product.Status == OrderItemStatus.Served || product.Status == OrderItemStatus.CookingCompleted);
        }

        private static bool AnyItemStartedCooking(this IDeliveryOrder delivery)
        {
            if (delivery == null)
                return false;

            var notDeletedProducts = delivery.Items.Where(product => !product.Deleted);

            // Deleted items never count, even if their status is CookingStarted or
            // PrintedNotCooking.
            return notDeletedProducts
                .Any(product => product.Status == OrderItemStatus.CookingStarted ||
                                product.Status == OrderItemStatus.PrintedNotCooking);
        }
    }
}
