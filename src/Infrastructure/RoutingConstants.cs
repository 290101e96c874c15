/*
 * Holds the relative URL pieces for the service's HTTP API. Controller routes start with api/v1/,
 * and the rest are action segments with no leading slash. These values travel as URL text, so each
 * must match the server's routes exactly, including letter case and dashes. Renaming a constant is
 * harmless, but editing a value changes the request sent.
 */
namespace Resto.Front.Api.FenviLix.Infrastructure
{
    public static class RoutingConstants
    {
        /// <summary>
        /// This is one of eight controller routes here. Each starts with api/v1/ and has no
        /// trailing slash.
        /// </summary>
        public const string BraratroFrontDeliveryControllerRoute = "api/v1/frontdelivery";

        public const string CreateDeliveryOrderRoute = "create-delivery-order";

        public const string UpdateDeliveryStatusRoute = "update-delivery-status";

        public const string CloseDeliveryOrderRoute = "close-delivery-order";

        public const string RegisterPaymentTypeRoute = "register-payment-type";

        public const string BraratroFrontControllerRoute = "api/v1/front";

        public const string BraratroFrontOrderControllerRoute = "api/v1/frontorder";

        public const string GetAvailableBonusesRoute = "guest-available-bonuses";

        public const string PayOrderRoute = "pay";

        public const string CancelPaymentRoute = "cancel-payment";

        public const string AbortOrderRoute = "abort";

        public const string RefundOrderRoute = "refund";

        public const string GuestManagementControllerRoute = "api/v1/guests-management";

        public const string GetGuestByExternalCodeRoute = "by-external-code";

        public const string GetGuestByQrCodeRoute = "by-qr-code";

        public const string UpdateOrderRoute = "update";

        public const string CloseOrderRoute = "close";

        public const string CheckIsGuestLoyaltyMemberRoute = "is-loyalty-member";

        public const string GetByPhone4LastDigitsRoute = "by-phone-4-last-digits";

        /// <summary>
        /// Contains a slash, so it spans two path segments.
        /// </summary>
        public const string SendVkCodeRoute = "vk/send-code";

        public const string AuthControllerRoute = "api/v1/auth";

        public const string RemoveGuestRoute = "remove-guest-from-order";

        public const string GetNotificationStatusesRoute = "notification-channels-status";

        public const string NotificationControllerRoute = "api/v1/notification-settings";

        public const string GetGuestInfoRoute = "guest-info";

        public const string UpdateGuestCommentRoute = "guest-comment";

        public const string GetLicenseRoute = "license";

        /// <summary>
        /// Spans two segments like SendVkCodeRoute, and differs from it only in the first segment.
        /// </summary>
        public const string SendSmsCodeRoute = "sms/send-code";

        public const string GuestVerificationControllerRoute = "api/v1/order-guest-addition-settings";

        public const string OrganizationSettingsControllerRoute = "api/v1/organization-settings";

        /// <summary>
        /// Spans two segments, whereas most action routes here are a single segment.
        /// </summary>
        public const string GetPrintSettingsRoute = "receipt-qr/print-info";
    }
}
