/*
 * Response model with one value: the organization's license type as an OrganizationLicenseType.
 */
using Resto.Front.Api.FenviLix.Models.OrganizationManagement.Enums;

namespace Resto.Front.Api.FenviLix.Models.OrganizationManagement.Responses
{
    public sealed class GetOrganizationLicenseTypeResponse
    {
       public OrganizationLicenseType LicenseType { get; set; }
    }
}
