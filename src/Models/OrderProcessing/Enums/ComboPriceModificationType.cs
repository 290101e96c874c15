/*
 * Lists combo price rules numbered from 1. No member is 0, yet 0 is what an unset field holds.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums
{
    public enum ComboPriceModificationType
    {
        FixedPrice = 1,

        FixedPositionPrice = 2,

        CheapestProductDiscountPercent = 3,

        MostExpensiveProductDiscountPercent = 4,

        DiscountPercent = 5,

        FixedCustomPositionPrice = 6,
    }
}
