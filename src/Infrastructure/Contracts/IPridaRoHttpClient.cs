using System.Threading.Tasks;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.GuestManager.Requests;
using Resto.Front.Api.FenviLix.Models.GuestManager.Responses;
using Resto.Front.Api.FenviLix.Models.NotificationManager.Requests;
using Resto.Front.Api.FenviLix.Models.NotificationManager.Responses;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.Delivery;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses;
using Resto.Front.Api.FenviLix.Models.OrganizationManagement.Requests;
using Resto.Front.Api.FenviLix.Models.OrganizationManagement.Responses;
using System.Threading;
using Resto.Front.Api.FenviLix.Models.GuestAuthService.Responses;
using Resto.Front.Api.FenviLix.Models.TerminalAuth;
using Resto.Front.Api.FenviLix.Models.TerminalAuth.Responses;

namespace Resto.Front.Api.FenviLix.Infrastructure.Contracts
{
    /// <summary>
    /// Client for the loyalty service. Each call maps to one route in RoutingConstants, and only
    /// the phone lookup takes a cancellation token.
    /// </summary>
    public interface IPridaRoHttpClient
    {
        /// <summary>
        /// Sends request to update delivery status.
        /// </summary>
        /// <param name="request"><see cref="UpdateDeliveryStatusRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task UpdateDeliveryStatusAsync(UpdateDeliveryStatusRequest request);

        /// <summary>
        /// Sends request to update delivery guest comment.
        /// </summary>
        /// <param name="request"><see cref="UpdateGuestCommentRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task UpdateGuestCommentAsync(UpdateGuestCommentRequest request);

        /// <summary>
        /// Sends request to create delivery order in pridaro.
        /// </summary>
        /// <param name="request"><see cref="CreateDeliveryOrderRequest"/>.</param>
        /// <returns><see cref="CreateDeliveryOrderResponse"/>.</returns>
        Task<CreateDeliveryOrderResponse> CreateDeliveryOrderAsync(CreateDeliveryOrderRequest request);

        /// <summary>
        /// Sends request to close delivery order in pridaro.
        /// </summary>
        /// <param name="request"><see cref="CloseDeliveryOrderRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task CloseDeliveryOrderAsync(CloseDeliveryOrderRequest request);

        /// <summary>
        /// Sends request to register payment type.
        /// </summary>
        /// <param name="request"><see cref="RegisterPaymentTypeRequest"/>.</param>
        /// <returns><see cref="RegisterPaymentTypeResponse"/>.</returns>
        Task<RegisterPaymentTypeResponse> RegisterPaymentTypeAsync(RegisterPaymentTypeRequest request);

        /// <summary>
        /// Sends request to get guest available bonuses.
        /// </summary>
        /// <param name="request"><see cref="GetGuestAvailableBonusesRequest"/>.</param>
        /// <returns><see cref="GetGuestAvailableBonusesResponse"/>.</returns>
        Task<GetGuestAvailableBonusesResponse> GetGuestAvailableBonusesAsync(GetGuestAvailableBonusesRequest request);

        /// <summary>
        /// Sends request to get guest by external code.
        /// </summary>
        /// <param name="request"><see cref="GetByExternalCodeRequest"/>.</param>
        /// <returns><see cref="GuestDto"/>.</returns>
        Task<GuestDto> GetGuestByExternalCodeAsync(GetByExternalCodeRequest request);

        /// <summary>
        /// Sends request to get guest by QR code.
        /// </summary>
        /// <param name="request"><see cref="GetByQrCodeRequest"/>.</param>
        /// <returns><see cref="GuestDto"/>.</returns>
        Task<GuestDto> GetByQrCodeAsync(GetByQrCodeRequest request);

        /// <summary>
        /// Sends request to check guest is loyalty member.
        /// </summary>
        /// <param name="request"><see cref="CheckIsGuestLoyaltyMemberRequest"/>.</param>
        /// <returns><see cref="CheckIsGuestLoyaltyMemberResponse"/>.</returns>
        Task<CheckIsGuestLoyaltyMemberResponse> CheckIsGuestLoyaltyMemberAsync(CheckIsGuestLoyaltyMemberRequest request);

        /// <summary>
        /// Sends request to get guests by phone 4 last digits.
        /// </summary>
        /// <param name="request"><see cref="GetByPhone4LastDigitsRequest"/>.</param>
        /// <returns><see cref="GetBaseGuestInfoResponse"/>.</returns>
        Task<GetBaseGuestInfoResponse> GetGuestsByPhone4LastDigitsAsync(GetByPhone4LastDigitsRequest request, System.Threading.CancellationToken token = default);

        /// <summary>
        /// Sends request to create order.
        /// </summary>
        /// <param name="request"><see cref="CreateOrderRequest"/>.</param>
        /// <returns><see cref="CreateOrderResponse"/>.</returns>
        Task<CreateOrderResponse> CreateOrderAsync(CreateOrderRequest request);

        /// <summary>
        /// Sends request to update order.
        /// </summary>
        /// <param name="request"><see cref="UpdateOrderRequest"/>.</param>
        /// <returns><see cref="LoyaltyCalculationResponse"/>.</returns>
        Task<LoyaltyCalculationResponse> UpdateOrderAsync(UpdateOrderRequest request);

        /// <summary>
        /// Sends request to close order.
        /// </summary>
        /// <param name="request"><see cref="CloseOrderRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task CloseOrderAsync(CloseOrderRequest request);

        /// <summary>
        /// Sends request to pay order.
        /// </summary>
        /// <param name="request"><see cref="PayOrderRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task PayOrderAsync(PayOrderRequest request);

        /// <summary>
        /// Sends request to cancel payment.
        /// </summary>
        /// <param name="request"><see cref="CancelPaymentRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task CancelPaymentAsync(CancelPaymentRequest request);

        /// <summary>
        /// Sends request to abort order.
        /// </summary>
        /// <param name="request"><see cref="AbortOrderRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task AbortOrderAsync(AbortOrderRequest request);

        /// <summary>
        /// Sends request to refund order.
        /// </summary>
        /// <param name="request"><see cref="RefundOrderRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task RefundOrderAsync(RefundOrderRequest request);

        /// <summary>
        /// Sends request to send verification code to vk id.
        /// </summary>
        /// <param name="request"><see cref="VkSendCodeRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task SendVkCodeAsync(VkSendCodeRequest request);

        /// <summary>
        /// Sends request to remove guest.
        /// </summary>
        /// <param name="request"><see cref="RemoveGuestFromOrderRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task RemoveGuestAsync(RemoveGuestFromOrderRequest request);

        /// <summary>
        /// Sends request to get notification channels statuses.
        /// </summary>
        /// <param name="request"><see cref="GetNotificationChannelsStatusRequest"/>.</param>
        /// <returns><see cref="GetNotificationChannelsStatusResponse"/>.</returns>
        Task<GetNotificationChannelsStatusResponse> GetNotificationChannelsStatusAsync(GetNotificationChannelsStatusRequest request);

        /// <summary>
        /// Sends request to send verification code to sms.
        /// </summary>
        /// <param name="request"><see cref="SmsSendCodeRequest"/>.</param>
        /// <returns><see cref="Task"/>.</returns>
        Task SendSmsCodeAsync(SmsSendCodeRequest request);

        /// <summary>
        /// Sends request to get guest info.
        /// </summary>
        /// <param name="request"><see cref="GetGuestInfoRequest"/>.</param>
        /// <returns><see cref="GetGuestInfoResponse"/>.</returns>
        Task<GetGuestInfoResponse> GetGuestInfoAsync(GetGuestInfoRequest request);

        /// <summary>
        /// Sends request to get organization license type.
        /// </summary>
        /// <returns><see cref="GetOrganizationLicenseTypeResponse"/>.</returns>
        Task<GetOrganizationLicenseTypeResponse> GetOrganizationLicenseTypeAsync();

        /// <summary>
        /// Sends request to get guest verification settings
        /// </summary>
        /// <returns><see cref="GetGuestVerificationSettingsResponse"/>.</returns>
        Task<GetGuestVerificationSettingsResponse> GetGuestVerificationSettingsAsync();

        /// <summary>
        /// Sends request to get print data.
        /// </summary>
        /// <returns><see cref="GetPrintSettingsResponse"/>.</returns>
        Task<GetPrintSettingsResponse> GetPrintSettingsAsync();

        /// <summary>
        /// Registers the terminal's credentials. A terminal already registered with another secret
        /// gives TerminalAlreadyRegisteredException.
        /// </summary>
        Task RegisterTerminalAsync(TerminalCredentials credentials, CancellationToken token);

        /// <summary>
        /// Logs the terminal in. Wrong credentials give TerminalUnauthorizedException.
        /// </summary>
        Task<LoginTerminalResponse> LoginTerminalAsync(TerminalCredentials credentials, CancellationToken token);
    }
}
