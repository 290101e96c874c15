/*
 * Guest lookup by the token read from a QR code; the CRM id is optional.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class GetByQrCodeRequest
    {
        public string GuestToken { get; set; } = null!;

        public string? CrmId { get; set; }
    }
}
