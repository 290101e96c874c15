/*
 * Sends the plugin's calls to two remote API gateways over HTTP and turns their JSON replies into
 * typed models. Route strings are built once, in the static constructor, from the two gateway base
 * addresses in the application settings. Each public method picks one of those routes. GET calls
 * add query parameters, while POST, PUT and PATCH calls send the request as a JSON body, and every
 * call hands a delegate to ExecuteWithRetryAsync. That method logs the call and runs the delegate
 * under the injected retry policy, using a fresh named HttpClient per attempt. It throws when the
 * final response has a non-success status, so a returned task either completes with a successful
 * response or faults.
 */
using Flurl;
using Microsoft.Extensions.DependencyInjection;
using Polly;
using Resto.Front.Api.FenviLix.Core;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.GuestAuthService.Responses;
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
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Settings = Resto.Front.Api.FenviLix.Properties.Settings;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    /// <summary>
    /// Maps typed request objects to gateway routes. Methods that return a bare Task still send the
    /// request and fault on a non-success status; they just do not read the response body.
    /// </summary>
    public sealed class PridaRoHttpClient : IPridaRoHttpClient
    {
        /// <summary>
        /// Used only by the GET calls that pass it explicitly. Property names match regardless of
        /// case, and enum values are read from their string names, so a JSON value "Active" maps to
        /// an enum member named Active. Calls that pass no options fall back to the defaults
        /// System.Net.Http.Json applies when its options argument is null.
        /// </summary>
        private readonly JsonSerializerOptions _jsonOptions = new()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };
        
        /// <summary>
        /// Runs once per process, before the first use of the type, so changing the base addresses
        /// in Settings.Default after that point does not change the routes. Any exception thrown
        /// here fails type initialization and reappears as a TypeInitializationException on every
        /// later use of the class.
        /// </summary>
        static PridaRoHttpClient()
        {
            var settings = Settings.Default;

            // Flurl joins segments with a single slash, so routes come out as the base, then
            // api/v1/frontdelivery, then the action, for example base +
            // /api/v1/frontdelivery/create-delivery-order. Each route is flattened to a string so
            // it can be stored in a static field and extended later with query parameters.
            var baseFrontDelivery = settings.ApiGatewayBase
                .AppendPathSegment("api/v1/frontdelivery")
                .ToString();
            s_UpdateDeliveryStatusRoute = baseFrontDelivery.AppendPathSegment("update-delivery-status").ToString();
            s_CreateDeliveryOrderRoute = baseFrontDelivery.AppendPathSegment("create-delivery-order").ToString();
            s_CloseDeliveryOrderRoute = baseFrontDelivery.AppendPathSegment("close-delivery-order").ToString();

            var baseFront = settings.ApiGatewayBase
                .AppendPathSegment("api/v1/front")
                .ToString();
            s_RegisterPaymentTypeRoute = baseFront.AppendPathSegment("register-payment-type").ToString();
            s_GetLicenseRoute = baseFront.AppendPathSegment("license").ToString();

            var baseFrontOrder = settings.ApiGatewayBase
                .AppendPathSegment("api/v1/frontorder")
                .ToString();
            s_GetGuestAvailableBonusesRoute = baseFrontOrder.AppendPathSegment("guest-available-bonuses").ToString();
            s_PayOrderRoute = baseFrontOrder.AppendPathSegment("pay").ToString();
            s_CancelPaymentRoute = baseFrontOrder.AppendPathSegment("cancel-payment").ToString();
            s_RefundOrderRoute = baseFrontOrder.AppendPathSegment("refund").ToString();
            s_AbortOrderRoute = baseFrontOrder.AppendPathSegment("abort").ToString();
            // Order creation posts to the bare order base, while every other order action adds its
            // own segment after it.
            s_CreateOrderRoute = baseFrontOrder;
            s_UpdateOrderRoute = baseFrontOrder.AppendPathSegment("update").ToString();
            s_CloseOrderRoute = baseFrontOrder.AppendPathSegment("close").ToString();
            s_RemoveGuestRoute = baseFrontOrder.AppendPathSegment("remove-guest-from-order").ToString();

            // Guest verification settings live on the main gateway, unlike the guest lookups
            // below, which use the guest gateway.
            s_GetGuestVerificationSettingsRoute = settings.ApiGatewayBase
                .AppendPathSegment("api/v1/order-guest-addition-settings")
                .ToString();

            // Guest management, auth and print settings are built on GuestApiGatewayBase, while
            // the order, delivery, front and notification routes use ApiGatewayBase. The two
            // settings can therefore point at different hosts.
            var guestBase = settings.GuestApiGatewayBase
                .AppendPathSegment("api/v1/guests-management")
                .ToString();
            s_GetGuestByExternalCodeRoute = guestBase.AppendPathSegment("by-external-code").ToString();
            s_GetGuestByQrCodeRoute = guestBase.AppendPathSegment("by-qr-code").ToString();
            s_CheckIsGuestLoyaltyMemberRoute = guestBase.AppendPathSegment("is-loyalty-member").ToString();
            s_GetGuestsByPhone4LastDigitsRoute = guestBase.AppendPathSegment("by-phone-4-last-digits").ToString();
            s_GetGuestInfoRoute = guestBase.AppendPathSegment("guest-info").ToString();
            s_UpdateGuestCommentRoute = guestBase.AppendPathSegment("guest-comment").ToString();

            var authBase = settings.GuestApiGatewayBase
                .AppendPathSegment("api/v1/auth")
                .ToString();
            // Segments containing a slash, such as vk/send-code, are appended as written and end
            // up as two path levels.
            s_SendVkCodeRoute = authBase.AppendPathSegment("vk/send-code").ToString();
            s_SendSmsCodeRoute = authBase.AppendPathSegment("sms/send-code").ToString();


            s_GetCommunicationStatusRoute = settings.ApiGatewayBase
                .AppendPathSegment("api/v1/notification-settings")
                .AppendPathSegment("notification-channels-status")
                .ToString();

            s_GetPrintSettingsRoute = settings.GuestApiGatewayBase
                .AppendPathSegment("api/v1/organization-settings")
                .AppendPathSegment("receipt-qr/print-info")
                .ToString();
        }

        private readonly IPluginLogger _logger;
        
        private readonly IHttpClientFactory _factory;

        private readonly IOperationPolicyProvider _policyProvider;

        #region Static Api paths
        /// <summary>
        /// Assigned only in the static constructor and only read afterwards.
        /// </summary>
        private static string s_UpdateDeliveryStatusRoute;
        private static string s_CreateDeliveryOrderRoute;
        private static string s_CloseDeliveryOrderRoute;

        private static string s_RegisterPaymentTypeRoute;

        private static string s_GetGuestAvailableBonusesRoute;
        private static string s_PayOrderRoute;
        private static string s_CancelPaymentRoute;
        private static string s_RefundOrderRoute;
        private static string s_AbortOrderRoute;

        private static string s_GetGuestByExternalCodeRoute;
        private static string s_GetGuestByQrCodeRoute;

        private static string s_CreateOrderRoute;
        private static string s_UpdateOrderRoute;
        private static string s_CloseOrderRoute;

        private static string s_CheckIsGuestLoyaltyMemberRoute;

        private static string s_GetGuestsByPhone4LastDigitsRoute;

        private static string s_SendVkCodeRoute;

        private static string s_RemoveGuestRoute;

        private static string s_GetCommunicationStatusRoute;

        private static string s_GetGuestInfoRoute;

        private static string s_UpdateGuestCommentRoute;

        private static string s_GetLicenseRoute;

        private static string s_GetGuestVerificationSettingsRoute;

        private static string s_SendSmsCodeRoute;

        private static string s_GetPrintSettingsRoute;
        #endregion

        /// <summary>
        /// All three dependencies come from the caller. The factory supplies a new client per
        /// attempt, and the policy provider supplies the retry policy that wraps every request.
        /// </summary>
        public PridaRoHttpClient(
            IHttpClientFactory factory,
            IOperationPolicyProvider policyProvider,
            IPluginLogger logger)
        {
            _factory = factory;
            _policyProvider = policyProvider;
            _logger = logger;
        }

        /// <summary>
        /// Sends a PATCH with the request as its JSON body. The task faults with
        /// HttpRequestException when the final status is not a success.
        /// </summary>
        public Task UpdateDeliveryStatusAsync(UpdateDeliveryStatusRequest request)
        {
            return PatchAsync(s_UpdateDeliveryStatusRoute, request);
        }
        
        public Task UpdateGuestCommentAsync(UpdateGuestCommentRequest request)
        {
            return PatchAsync(s_UpdateGuestCommentRoute, request);
        }

        /// <summary>
        /// ExecuteWithRetryAsync has already thrown for a non-success status, so the body read here
        /// comes from a successful response. It is read with the default options, not _jsonOptions.
        /// </summary>
        public async Task<CreateDeliveryOrderResponse> CreateDeliveryOrderAsync(CreateDeliveryOrderRequest request)
        {
            var response = await PostAsync(s_CreateDeliveryOrderRoute, request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<CreateDeliveryOrderResponse>();
        }
        
        public Task CloseDeliveryOrderAsync(CloseDeliveryOrderRequest request)
        {
            return PutAsync(s_CloseDeliveryOrderRoute, request);
        }

        public async Task<RegisterPaymentTypeResponse> RegisterPaymentTypeAsync(RegisterPaymentTypeRequest request)
        {
            var response = await PostAsync(s_RegisterPaymentTypeRoute, request);
            // The null-forgiving operator only silences the compiler; if the body is the JSON
            // literal null, the caller still receives null.
            return (await response.Content.ReadFromJsonAsync<RegisterPaymentTypeResponse>())!;
        }

        public Task<GetGuestAvailableBonusesResponse> GetGuestAvailableBonusesAsync(
            GetGuestAvailableBonusesRequest request)
        {
            // NullValueHandling.Remove leaves the parameter out when its value is null. The query
            // key is the C# property name itself: OrderId = 42 gives
            // .../guest-available-bonuses?OrderId=42, and a null OrderId gives the bare route.
            var url = s_GetGuestAvailableBonusesRoute
                .AppendQueryParam(nameof(request.OrderId), request.OrderId, NullValueHandling.Remove);

            return GetAsync<GetGuestAvailableBonusesResponse>(url);
        }
        
        public Task<GuestDto> GetGuestByExternalCodeAsync(GetByExternalCodeRequest request)
        {
            // A null CrmId or ExternalCode is simply omitted, so with both null the request goes
            // to the bare route. Parameters appear in the order they are appended.
            var url = s_GetGuestByExternalCodeRoute
                .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove)
                .AppendQueryParam(nameof(request.ExternalCode), request.ExternalCode, NullValueHandling.Remove);

            return GetAsync<GuestDto>(url, _jsonOptions);
        }

        public Task<GuestDto> GetByQrCodeAsync(GetByQrCodeRequest request)
        {
            var url = s_GetGuestByQrCodeRoute
                .AppendQueryParam(nameof(request.GuestToken), request.GuestToken, NullValueHandling.Remove)
                .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove);

            return GetAsync<GuestDto>(url, _jsonOptions);
        }
        
        public Task<CheckIsGuestLoyaltyMemberResponse> CheckIsGuestLoyaltyMemberAsync(
            CheckIsGuestLoyaltyMemberRequest request)
        {
            var url = s_CheckIsGuestLoyaltyMemberRoute
                .AppendQueryParam(nameof(request.Phone), request.Phone, NullValueHandling.Remove)
                .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove);

            return GetAsync<CheckIsGuestLoyaltyMemberResponse>(url);
        }
        
        /// <summary>
        /// The only public method that takes a cancellation token. GetAsync passes it both to the
        /// retry policy and to the body read.
        /// </summary>
        public Task<GetBaseGuestInfoResponse> GetGuestsByPhone4LastDigitsAsync(GetByPhone4LastDigitsRequest request,
            CancellationToken token = default)
        {
            var url = s_GetGuestsByPhone4LastDigitsRoute
                .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove)
                .AppendQueryParam(nameof(request.PhoneNumber), request.PhoneNumber, NullValueHandling.Remove);

            return GetAsync<GetBaseGuestInfoResponse>(url, token: token);
        }

        public async Task<CreateOrderResponse> CreateOrderAsync(CreateOrderRequest request)
        {
            var response = await PostAsync(s_CreateOrderRoute, request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<CreateOrderResponse>();
        }

        public async Task<LoyaltyCalculationResponse> UpdateOrderAsync(UpdateOrderRequest request)
        {
            var response = await PutAsync(s_UpdateOrderRoute, request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<LoyaltyCalculationResponse>();
        }

        /// <summary>
        /// Returns the POST task directly, so the response is neither read nor disposed here.
        /// Awaiting the task still surfaces a non-success status as an exception, and the same
        /// holds for the other bare-Task POST wrappers below.
        /// </summary>
        public Task CloseOrderAsync(CloseOrderRequest request)
        {
            return PostAsync(s_CloseOrderRoute, request);
        }

        public Task PayOrderAsync(PayOrderRequest request)
        {
            return PostAsync(s_PayOrderRoute, request);
        }

        public Task CancelPaymentAsync(CancelPaymentRequest request)
        {
            return PostAsync(s_CancelPaymentRoute, request);
        }

        public Task AbortOrderAsync(AbortOrderRequest request)
        {
            return PostAsync(s_AbortOrderRoute, request);
        }

        public Task RefundOrderAsync(RefundOrderRequest request)
        {
            return PostAsync(s_RefundOrderRoute, request);
        }

        public Task SendVkCodeAsync(VkSendCodeRequest request)
        {
            return PostAsync(s_SendVkCodeRoute, request);
        }
        
        public Task SendSmsCodeAsync(SmsSendCodeRequest request)
        {
            return PostAsync(s_SendSmsCodeRoute, request);
        }

        public Task RemoveGuestAsync(RemoveGuestFromOrderRequest request)
        {
            return PostAsync(s_RemoveGuestRoute, request);
        }

        public Task<GetNotificationChannelsStatusResponse> GetNotificationChannelsStatusAsync(
            GetNotificationChannelsStatusRequest request)
        {
            var url = s_GetCommunicationStatusRoute
                .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove);

            return GetAsync<GetNotificationChannelsStatusResponse>(url);
        }
        
        public Task<GetGuestInfoResponse> GetGuestInfoAsync(GetGuestInfoRequest request)
        {
            var url = s_GetGuestInfoRoute
                .AppendQueryParam(nameof(request.GuestId), request.GuestId, NullValueHandling.Remove);

            return GetAsync<GetGuestInfoResponse>(url, _jsonOptions);
        }
        
        /// <summary>
        /// The license, verification settings and print settings calls take no parameters. They are
        /// read with _jsonOptions so enum fields can arrive as strings.
        /// </summary>
        public Task<GetOrganizationLicenseTypeResponse> GetOrganizationLicenseTypeAsync()
        {
            return GetAsync<GetOrganizationLicenseTypeResponse>(s_GetLicenseRoute, _jsonOptions);
        }

        public Task<GetGuestVerificationSettingsResponse> GetGuestVerificationSettingsAsync()
        {
            return GetAsync<GetGuestVerificationSettingsResponse>(s_GetGuestVerificationSettingsRoute, _jsonOptions);
        }

        public Task<GetPrintSettingsResponse> GetPrintSettingsAsync()
        {
            return GetAsync<GetPrintSettingsResponse>(s_GetPrintSettingsRoute, _jsonOptions);
        }
        
        /// <summary>
        /// POST метод с проверками и Retry
        /// </summary>
        private Task<HttpResponseMessage> PostAsync<TModel>(
            string url,
            TModel request,
            CancellationToken token = default)
        {
            // The lambda runs PostAsJsonAsync again on every attempt, so each retry serializes the
            // request anew and uses a newly created client. TModel here is the request type, which
            // becomes the log label and the Polly operation key.
            return ExecuteWithRetryAsync<TModel>(ct =>
                CreateHttpClient().PostAsJsonAsync(url, request, ct), token);
        }
        
        private Task<HttpResponseMessage> PutAsync<TModel>(
            string url,
            TModel request,
            CancellationToken token = default)
        {
            return ExecuteWithRetryAsync<TModel>(ct =>
                CreateHttpClient().PutAsJsonAsync(url, request, ct), token);
        }
        
        private Task<HttpResponseMessage> PatchAsync<TModel>(
            string url,
            TModel request,
            CancellationToken token = default)
        {
            return ExecuteWithRetryAsync<TModel>(ct =>
                CreateHttpClient().PatchAsJsonAsync(url, request, ct), token);
        }
        
        /// <summary>
        /// GET метод с проверками и Retry
        /// </summary>
        private async Task<TModel> GetAsync<TModel>(
            string uri,
            JsonSerializerOptions options = null, 
            CancellationToken token = default)
        {
            using HttpResponseMessage response = await ExecuteWithRetryAsync<TModel>(ct =>
                CreateHttpClient().GetAsync(uri, ct), token);

            // For GET calls TModel is the response type, so it names both the log entries and the
            // deserialization target. The body is read with the caller's token before the using
            // declaration disposes the response.
            return await response.Content.ReadFromJsonAsync<TModel>(options, cancellationToken: token);
        }
        
        /// <summary>
        /// A named client: its handlers and any default settings come from its registration under
        /// Constants.EnrichedHeadersHttpClient, not from this class.
        /// </summary>
        private HttpClient CreateHttpClient()
        {
            return _factory.CreateClient(Constants.EnrichedHeadersHttpClient);
        }
        
        private async Task<HttpResponseMessage> ExecuteWithRetryAsync<TModel>(
            Func<CancellationToken, Task<HttpResponseMessage>> action,
            CancellationToken token)
        {
            // Type.ToString gives the full name, namespace included. For PayOrderAsync that is
            // Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.PayOrderRequest, and a
            // generic type would also show its backtick arity.
            var model = typeof(TModel).ToString();
            
            _logger.LogInformation($"Send {model} request");
            
            HttpResponseMessage response;
            try
            {
                // The Polly Context carries the type name as its operation key, where the policy's
                // callbacks can read it. The context argument of the executed delegate is ignored,
                // and only the cancellation token the policy supplies is forwarded to the request.
                // Which outcomes are retried, and how often, is decided by HttpRetryPolicy.
                response = await _policyProvider
                    .HttpRetryPolicy
                    .ExecuteAsync(
                        (_, ct) => action(ct),
                        new Context(model), 
                        token);
            }
            catch(Exception ex)
            {
                // Any exception escaping the policy, cancellation included, is logged with its
                // type name and message. The bare throw then rethrows it unchanged, so the caller
                // sees the original exception and stack trace.
                _logger.LogError($"Request {model} failed after retries. Exception: {ex.GetType().Name}: {ex.Message}");
                throw;
            }

            // The policy can hand back a response with a failure status instead of throwing. That
            // case is logged with both the numeric and the named status, for example HTTP 503
            // (ServiceUnavailable).
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError(
                    $"Request {model} returned HTTP {(int)response.StatusCode} ({response.StatusCode})");
            }

            // EnsureSuccessStatusCode returns the same response on success and throws
            // HttpRequestException otherwise. This makes a failure status look to callers like any
            // other failed request.
            return response.EnsureSuccessStatusCode();
        }
    }
}
