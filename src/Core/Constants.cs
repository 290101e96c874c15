/*
 * Shared string names and keys: a payment type name, a bonus sum key, two order flags, a channel
 * name and three HTTP client names; fields are mutable statics, so reassignment affects all
 * readers.
 */
namespace Resto.Front.Api.FenviLix.Core
{
    public static class Constants
    {
        public static string PridaRoPaymentTypeName = "DH Bonus";
        public static string BonusSumKey = "DhBonusSum";
        public static string IsExternalFlag = "IsExternalOrder";
        public static string IsTableOrder = "IsTableOrder";
        public static string VkCommunicationChannelName = "VkontakteCommunicationChannel";
        public static string EnrichedHeadersHttpClient = "EnrichedHeadersHttpClient";
        public static string CheckNetworkHttpClient = "CheckNetworkHttpClient";
        public static string TerminalAuthorizedHttpClient = "TerminalAuthorizedHttpClient";
    }
}
