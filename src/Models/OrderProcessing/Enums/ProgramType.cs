/*
 * Lists program kinds. An unset value reads as Money, which is 0.
 */
namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums
{
    public enum ProgramType
    {
        Money = 0,

        Bonus = 1,

        Product = 2,

        Discount = 3,

        Certificate = 4,
    }
}
