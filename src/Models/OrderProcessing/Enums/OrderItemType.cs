/*
 * Lists order item kinds. An unset value reads as ProductItem, which is 0.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums
{
    public enum OrderItemType
    {
        ProductItem = 0,

        CompoundComponent = 1,

        Modifier = 2,

        CommonModifier = 3,
    }
}
