/*
 * Wraps the print settings used for receipt registration in one PrintSettings object.
 */
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Models.GuestManager.Responses
{
    public sealed class GetPrintSettingsResponse
    {
        public PrintSettings ReceiptRegistration { get; set; } = null!;
    }
}
