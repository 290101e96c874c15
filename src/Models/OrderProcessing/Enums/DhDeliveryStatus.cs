/*
 * Lists delivery stages from Unconfirmed to Closed, plus Cancelled. The values rise in declared
 * order, from 0 through 7.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums
{
    public enum DhDeliveryStatus
    {
        Unconfirmed = 0,

        Created = 1,

        CookingStarted = 2,

        Pending = 3,

        OnTheWay = 4,

        Delivered = 5,

        Closed = 6,

        Cancelled = 7,
    }
}
