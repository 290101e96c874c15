/*
 * Guest lookup by the last phone digits held in PhoneNumber, with an optional CRM id.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class GetByPhone4LastDigitsRequest
    {
        public string? CrmId { get; set; }

        /// <example>3456</example>
        public string PhoneNumber { get; set; } = null!;
    }
}
