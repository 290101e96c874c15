/*
 * Guest lookup by an external code, with an optional CRM id.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class GetByExternalCodeRequest
    {
        public string ExternalCode { get; set; } = null!;
        public string? CrmId { get; set; }
    }
}
