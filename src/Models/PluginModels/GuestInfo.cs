using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.GuestManager.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Guest bound to an order, as the plug-in keeps it in the order cache.
    /// </summary>
    public sealed class GuestInfo
    {
        public Guid? GuestId { get; set; }
        public string PhoneNumber { get; set; }
        public string FirstName { get; set; }
        public string SecondName { get; set; }
        public string MiddleName { get; set; }
        public DateTimeOffset? BirthDate { get; set; }
        public string Comment { get; set; }
        public decimal CurrentBalance { get; set; }
        public RankInfo Rank { get; set; }
        public List<ConsentDto> Consents { get; set; }
        public bool IsDhMember { get; set; }
        public bool IsAdded { get; set; }
        public Guid WalletId { get; set; }
        public List<RewardInfo> Rewards { get; set; } = new();

        /// <summary>
        /// Without this consent the guest cannot be added to an order.
        /// </summary>
        public bool IsPersonalDataConsentAccepted() => IsConsentAccepted(ConsentType.PersonalDataProcessing);

        public bool IsMarketingCommunicationsAccepted() => IsConsentAccepted(ConsentType.MarketingCommunications);

        private bool IsConsentAccepted(ConsentType consentType) =>
            Consents?.Any(c => c.ConsentType == consentType && c.IsAccepted) == true;
    }
}
