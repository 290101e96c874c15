/*
 * Lists delivery modes. An unset value reads as Delivery, which is 0.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums
{
    public enum DeliveryType
    {
        Delivery = 0,

        SelfPickup = 1,

        Common = 2,
    }
}
