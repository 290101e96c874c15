/*
 * Lists receipt kinds. Undefined is 0, so an unset value reads as Undefined.
 */
namespace Resto.Front.Api.FenviLix.Models.Enums
{
    public enum ReceiptType
    {
        Undefined = 0,

        Precheque = 1,

        FiscalCheque = 2,

        DeliveryInvoice = 3,

        PaymentReceipt = 4,
    }
}
