/*
 * Lists license tiers. None is 0, so an unset value means no license.
 */
namespace Resto.Front.Api.FenviLix.Models.OrganizationManagement.Enums
{
    public enum OrganizationLicenseType
    {
        None = 0,

        Free = 1,

        Start = 2,

        Pro = 3,
    }
}
