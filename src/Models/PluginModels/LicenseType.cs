using Resto.Front.Api.FenviLix.Models.OrganizationManagement.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// The organization's licence type; TypeNone means it has no licence.
    /// </summary>
    public sealed class LicenseType
    {
        public const OrganizationLicenseType TypeNone = OrganizationLicenseType.None;

        public OrganizationLicenseType Value { get; }

        public LicenseType(OrganizationLicenseType value)
        {
            Value = value;
        }
    }
}
