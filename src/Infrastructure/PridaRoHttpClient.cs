/*
 * Sends the plugin's requests to two remote gateways as JSON over HTTP and turns the answers into
 * typed models. All routes are built once, in the static constructor, from the two base addresses
 * in the application settings. The public methods other than the terminal ones go through
 * PostAsync, PutAsync, PatchAsync or GetAsync into ExecuteWithRetryAsync, which runs the call
 * under the shared retry policy, logs it and throws on any non-success status. Terminal
 * registration and login instead use PostTerminalAuthAsync with a different named client, and
 * check their own status codes before the general success check.
 */
using Microsoft.Extensions.DependencyInjection;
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
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Models.TerminalAuth;
using Resto.Front.Api.FenviLix.Models.TerminalAuth.Responses;
using Resto.Front.Api.FenviLix.Properties;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Flurl;

namespace Resto.Front.Api.FenviLix.Infrastructure;

/// <summary>
/// Типизированный клиент для сервисов программного центра.
/// </summary>
public sealed class PridaRoHttpClient : IPridaRoHttpClient
{
    /// <summary>
    /// Absolute request URLs, one per endpoint. They are set only by the static constructor and
    /// read by the instance methods; because they are static, every instance shares them.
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

    private static string s_RegisterTerminalRoute;

    private static string s_LoginTerminalRoute;

    /// <summary>
    /// Runs once per application domain, before the first use of the class, so changes to
    /// Settings.Default made after that point do not reach the routes. Flurl's AppendPathSegment
    /// joins segments with exactly one slash, so "api/v2/front" plus "license" gives
    /// {ApiGatewayBase}/api/v2/front/license whether or not the base ends with a slash.
    /// </summary>
    static PridaRoHttpClient()
    {
        var cfg = Settings.Default;

        string frontDeliveryRouteBase = cfg.ApiGatewayBase
            .AppendPathSegment("api/v2/frontdelivery");
        s_UpdateDeliveryStatusRoute = frontDeliveryRouteBase
            .AppendPathSegment("update-delivery-status");
        s_CreateDeliveryOrderRoute = frontDeliveryRouteBase
            .AppendPathSegment("create-delivery-order");
        s_CloseDeliveryOrderRoute = frontDeliveryRouteBase
            .AppendPathSegment("close-delivery-order");

        string frontRouteBase = cfg.ApiGatewayBase
            .AppendPathSegment("api/v2/front");
        s_RegisterPaymentTypeRoute = frontRouteBase
            .AppendPathSegment("register-payment-type");
        s_GetLicenseRoute = frontRouteBase
            .AppendPathSegment("license");

        string frontOrderRouteBase = cfg.ApiGatewayBase
            .AppendPathSegment("api/v2/frontorder");
        s_GetGuestAvailableBonusesRoute = frontOrderRouteBase
            .AppendPathSegment("guest-available-bonuses");
        s_PayOrderRoute = frontOrderRouteBase
            .AppendPathSegment("pay");
        s_CancelPaymentRoute = frontOrderRouteBase
            .AppendPathSegment("cancel-payment");
        s_RefundOrderRoute = frontOrderRouteBase
            .AppendPathSegment("refund");
        s_AbortOrderRoute = frontOrderRouteBase
            .AppendPathSegment("abort");
        // Order creation posts to the bare frontorder base, with no trailing segment.
        s_CreateOrderRoute = frontOrderRouteBase;
        s_UpdateOrderRoute = frontOrderRouteBase
            .AppendPathSegment("update");
        s_CloseOrderRoute = frontOrderRouteBase
            .AppendPathSegment("close");
        s_RemoveGuestRoute = frontOrderRouteBase
            .AppendPathSegment("remove-guest-from-order");
        s_GetGuestVerificationSettingsRoute = cfg.ApiGatewayBase
            .AppendPathSegment("api/v2/order-guest-addition-settings");

        // Guest lookup, guest comments, the auth code senders and the print settings use
        // GuestApiGatewayBase; all other routes use ApiGatewayBase.
        string guestManagerRouteBase = cfg.GuestApiGatewayBase
            .AppendPathSegment("api/v2/guests-management");
        s_GetGuestByExternalCodeRoute = guestManagerRouteBase
            .AppendPathSegment("by-external-code");
        s_GetGuestByQrCodeRoute = guestManagerRouteBase
            .AppendPathSegment("by-qr-code");
        s_CheckIsGuestLoyaltyMemberRoute = guestManagerRouteBase
            .AppendPathSegment("is-loyalty-member");
        s_GetGuestsByPhone4LastDigitsRoute = guestManagerRouteBase
            .AppendPathSegment("by-phone-4-last-digits");
        s_GetGuestInfoRoute = guestManagerRouteBase
            .AppendPathSegment("guest-info");
        s_UpdateGuestCommentRoute = guestManagerRouteBase
            .AppendPathSegment("guest-comment");

        string authRouteBase = cfg.GuestApiGatewayBase
            .AppendPathSegment("api/v2/auth");
        s_SendVkCodeRoute = authRouteBase
            .AppendPathSegment("vk/send-code");

        s_SendSmsCodeRoute = authRouteBase
            .AppendPathSegment("sms/send-code");

        s_GetCommunicationStatusRoute = cfg.ApiGatewayBase
            .AppendPathSegment("api/v2/notification-settings")
            .AppendPathSegment("notification-channels-status");

        s_GetPrintSettingsRoute = cfg.GuestApiGatewayBase
            .AppendPathSegment("api/v2/organization-settings")
            .AppendPathSegment("receipt-qr/print-info");

        string terminalAuthBase = cfg.ApiGatewayBase.AppendPathSegment("api/v1/terminal");
        s_RegisterTerminalRoute = terminalAuthBase.AppendPathSegment("register");
        s_LoginTerminalRoute = terminalAuthBase.AppendPathSegment("login");
    }

    /// <summary>
    /// Accepts property names in any letter case and enum values written as their names. Only the
    /// reads that pass this object get the enum converter; reads made with null options fall back
    /// to the web defaults of System.Net.Http.Json.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        Converters = { new JsonStringEnumConverter() },
    };

    /// <summary>
    /// The factory is asked for a new client on every attempt, and the policy provider supplies the
    /// retry policy for every request.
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

    private readonly IPluginLogger _logger;
    private readonly IHttpClientFactory _factory;
    private readonly IOperationPolicyProvider _policyProvider;

    #region FrontDeliveryApiController

    /// <summary>
    /// The response is not returned to the caller; a non-success status still surfaces as the
    /// HttpRequestException thrown inside ExecuteWithRetryAsync.
    /// </summary>
    public Task UpdateDeliveryStatusAsync(UpdateDeliveryStatusRequest request) =>
        PatchAsync(s_UpdateDeliveryStatusRoute, request);

    public Task UpdateGuestCommentAsync(UpdateGuestCommentRequest request) =>
        PatchAsync(s_UpdateGuestCommentRoute, request);

    public async Task<CreateDeliveryOrderResponse> CreateDeliveryOrderAsync(CreateDeliveryOrderRequest request)
    {
        // PostAsync has already thrown if the status was not a success, so the code that follows
        // only sees successful responses.
        var response = await PostAsync(s_CreateDeliveryOrderRoute, request);

        response.EnsureSuccessStatusCode();

        return await response.Content.ReadFromJsonAsync<CreateDeliveryOrderResponse>();
    }

    public Task CloseDeliveryOrderAsync(CloseDeliveryOrderRequest request) =>
        PutAsync(s_CloseDeliveryOrderRoute, request);

    #endregion

    #region FrontApiController

    public async Task<RegisterPaymentTypeResponse> RegisterPaymentTypeAsync(RegisterPaymentTypeRequest request)
    {
        var response = await PostAsync(s_RegisterPaymentTypeRoute, request);
        // There is no local status check because ExecuteWithRetryAsync throws before this read on
        // any failure.
        return await response.Content.ReadFromJsonAsync<RegisterPaymentTypeResponse>();
    }

    #endregion

    #region FrontOrderAprController

    public Task<GetGuestAvailableBonusesResponse> GetGuestAvailableBonusesAsync(GetGuestAvailableBonusesRequest request)
    {
        // The query key is the property name itself, so the request becomes ...?OrderId=value; a
        // null OrderId is left out of the query rather than sent empty.
        string url = s_GetGuestAvailableBonusesRoute
            .AppendQueryParam(nameof(request.OrderId), request.OrderId, NullValueHandling.Remove);

        return GetAsync<GetGuestAvailableBonusesResponse>(url);
    }

    #endregion

    #region GuestManagerController

    public Task<GuestDto> GetGuestByExternalCodeAsync(GetByExternalCodeRequest request)
    {
        // With CrmId null and ExternalCode set, only ExternalCode appears in the query; with both
        // null, the bare route is requested.
        string url = s_GetGuestByExternalCodeRoute
            .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove)
            .AppendQueryParam(nameof(request.ExternalCode), request.ExternalCode, NullValueHandling.Remove);

        return GetAsync<GuestDto>(url, _jsonOptions);
    }

    public Task<GuestDto> GetByQrCodeAsync(GetByQrCodeRequest request)
    {
        string url = s_GetGuestByQrCodeRoute
            .AppendQueryParam(nameof(request.GuestToken), request.GuestToken, NullValueHandling.Remove)
            .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove);

        return GetAsync<GuestDto>(url, _jsonOptions);
    }

    public Task<CheckIsGuestLoyaltyMemberResponse> CheckIsGuestLoyaltyMemberAsync(CheckIsGuestLoyaltyMemberRequest request)
    {
        string url = s_CheckIsGuestLoyaltyMemberRoute
            .AppendQueryParam(nameof(request.Phone), request.Phone, NullValueHandling.Remove)
            .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove);

        return GetAsync<CheckIsGuestLoyaltyMemberResponse>(url);
    }

    public Task<GetBaseGuestInfoResponse> GetGuestsByPhone4LastDigitsAsync(GetByPhone4LastDigitsRequest request, CancellationToken token = default)
    {
        string url = s_GetGuestsByPhone4LastDigitsRoute
            .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove)
            .AppendQueryParam(nameof(request.PhoneNumber), request.PhoneNumber, NullValueHandling.Remove);

        // The null is passed explicitly so the token can reach the third parameter; this response
        // is read with the library's default options.
        return GetAsync<GetBaseGuestInfoResponse>(url, null, token);
    }

    #endregion

    #region FrontOrderController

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
    /// PayOrderAsync, CancelPaymentAsync, AbortOrderAsync, RefundOrderAsync, the code senders and
    /// RemoveGuestAsync below also discard the response and report failure only by throwing.
    /// </summary>
    public Task CloseOrderAsync(CloseOrderRequest request) =>
        PostAsync(s_CloseOrderRoute, request);

    /// <inheritdoc/>
    public Task PayOrderAsync(PayOrderRequest request) =>
        PostAsync(s_PayOrderRoute, request);

    /// <inheritdoc/>
    public Task CancelPaymentAsync(CancelPaymentRequest request) =>
        PostAsync(s_CancelPaymentRoute, request);

    /// <inheritdoc />
    public Task AbortOrderAsync(AbortOrderRequest request) =>
        PostAsync(s_AbortOrderRoute, request);

    /// <inheritdoc />
    public Task RefundOrderAsync(RefundOrderRequest request) =>
        PostAsync(s_RefundOrderRoute, request);

    public Task SendVkCodeAsync(VkSendCodeRequest request) =>
        PostAsync(s_SendVkCodeRoute, request);

    public Task SendSmsCodeAsync(SmsSendCodeRequest request) =>
        PostAsync(s_SendSmsCodeRoute, request);

    public Task RemoveGuestAsync(RemoveGuestFromOrderRequest request) =>
        PostAsync(s_RemoveGuestRoute, request);

    #endregion

    #region NotificationSettingsController

    public Task<GetNotificationChannelsStatusResponse> GetNotificationChannelsStatusAsync(GetNotificationChannelsStatusRequest request)
    {
        string url = s_GetCommunicationStatusRoute
            .AppendQueryParam(nameof(request.CrmId), request.CrmId, NullValueHandling.Remove);

        return GetAsync<GetNotificationChannelsStatusResponse>(url);
    }
    #endregion

    #region GuestApiController

    /// <inheritdoc/>
    public Task<GetGuestInfoResponse> GetGuestInfoAsync(GetGuestInfoRequest request)
    {
        string url = s_GetGuestInfoRoute
            .AppendQueryParam(nameof(request.GuestId), request.GuestId, NullValueHandling.Remove);

        return GetAsync<GetGuestInfoResponse>(url, _jsonOptions);
    }

    #endregion

    #region OrganizationManagementController

    public Task<GetOrganizationLicenseTypeResponse> GetOrganizationLicenseTypeAsync() =>
        GetAsync<GetOrganizationLicenseTypeResponse>(s_GetLicenseRoute, _jsonOptions);

    #endregion

    #region GuestAuthonticationController
    
    /// <inheritdoc />
    public Task<GetGuestVerificationSettingsResponse> GetGuestVerificationSettingsAsync() =>
        GetAsync<GetGuestVerificationSettingsResponse>(s_GetGuestVerificationSettingsRoute, _jsonOptions);

    #endregion
    
    #region PrintSettingsController

    public Task<GetPrintSettingsResponse> GetPrintSettingsAsync() =>
        GetAsync<GetPrintSettingsResponse>(s_GetPrintSettingsRoute, _jsonOptions);

    #endregion

    /// <summary>
    /// Bypasses ExecuteWithRetryAsync so that a 409 can be turned into its own exception before the
    /// general check. The type argument TerminalCredentials only labels the log lines and the
    /// policy context.
    /// </summary>
    public async Task RegisterTerminalAsync(
        TerminalCredentials credentials,
        CancellationToken token)
    {
        using var response = await PostTerminalAuthAsync<TerminalCredentials>(
            s_RegisterTerminalRoute,
            credentials,
            token);

        // A conflict is logged and reported as TerminalAlreadyRegisteredException instead of the
        // generic HttpRequestException that the later check would throw.
        if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
        {
            LogFailure<TerminalCredentials>(response);
            throw new TerminalAlreadyRegisteredException();
        }

        // Any other non-success status is logged and thrown as HttpRequestException; the response
        // is disposed when the method leaves, in either case.
        EnsureSuccessStatusCode<TerminalCredentials>(response);
    }

    public async Task<LoginTerminalResponse> LoginTerminalAsync(
        TerminalCredentials credentials,
        CancellationToken token)
    {
        // The type argument is the response type here, although the body sent is the credentials;
        // it only names the request in the logs.
        using var response = await PostTerminalAuthAsync<LoginTerminalResponse>(
            s_LoginTerminalRoute,
            credentials,
            token);

        // A 401 becomes TerminalUnauthorizedException so callers can tell bad credentials apart
        // from other failures.
        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            LogFailure<LoginTerminalResponse>(response);
            throw new TerminalUnauthorizedException();
        }

        EnsureSuccessStatusCode<LoginTerminalResponse>(response);

        // The body is read inside the using scope, before the response is disposed, and the same
        // token can cancel the read.
        return await response.Content.ReadFromJsonAsync<LoginTerminalResponse>(
            _jsonOptions,
            token);
    }

    /// <summary>
    /// The client is created inside the lambda, so every retry attempt gets a new client from the
    /// factory. The policy's own token is passed on, so cancellation by the policy or by the caller
    /// stops the HTTP call.
    /// </summary>
    private Task<HttpResponseMessage> PostAsync<TModel>(
        string url,
        TModel request,
        CancellationToken token = default)
    {
        return ExecuteWithRetryAsync<TModel>(
            ct => System.Net.Http.HttpClientExtensions.PostAsJsonAsync(CreateHttpClient(), url, request, ct),
            token);
    }

    private Task<HttpResponseMessage> PutAsync<TModel>(
        string url,
        TModel request,
        CancellationToken token = default)
    {
        return ExecuteWithRetryAsync<TModel>(
            ct => System.Net.Http.HttpClientExtensions.PutAsJsonAsync(CreateHttpClient(), url, request, ct),
            token);
    }

    /// <summary>
    /// Unlike the POST and PUT helpers, this calls the extension method directly on the client; the
    /// retry and status handling are the same.
    /// </summary>
    private Task<HttpResponseMessage> PatchAsync<TModel>(
        string url,
        TModel request,
        CancellationToken token = default) =>
        ExecuteWithRetryAsync<TModel>(
            ct => CreateHttpClient().PatchAsJsonAsync(url, request, ct),
            token);

    /// <summary>
    /// The same TModel is both the log label and the deserialized type. The response is disposed
    /// once the body has been read, and a non-success status throws before any read is tried.
    /// </summary>
    private async Task<TModel> GetAsync<TModel>(
        string uri,
        JsonSerializerOptions options = null,
        CancellationToken token = default)
    {
        using var response = await ExecuteWithRetryAsync<TModel>(
            ct => CreateHttpClient().GetAsync(uri, ct),
            token);

        return await response.Content.ReadFromJsonAsync<TModel>(options, token);
    }

    /// <summary>
    /// The factory's configuration for this name decides the handlers and headers; every request
    /// except the terminal ones uses it.
    /// </summary>
    private HttpClient CreateHttpClient() =>
        _factory.CreateClient(Constants.TerminalAuthorizedHttpClient);

    //Считачем, что для получения токена продключения, необходимо, как минимум,
    //заполнитить все заголовки (например, ресторан все равно будет добавлен),
    //в противном случае токен отправить не получится. Поэтому используем клиент
    //для заполнения заголовков, но без его заполнения токеном аутентификации.
    private Task<HttpResponseMessage> PostTerminalAuthAsync<TModel>(
        string url,
        TerminalCredentials credentials,
        CancellationToken token) =>
        SendWithRetryAsync<TModel>(
            ct => System.Net.Http.HttpClientExtensions.PostAsJsonAsync(
                _factory.CreateClient(Constants.EnrichedHeadersHttpClient),
                url,
                credentials,
                ct),
            token);

    /// <summary>
    /// Success path: the same response object is returned. Failure path: the status is logged and
    /// then an HttpRequestException is thrown, so callers never receive a failed response from this
    /// method.
    /// </summary>
    private async Task<HttpResponseMessage> ExecuteWithRetryAsync<TModel>(
        Func<CancellationToken, Task<HttpResponseMessage>> action,
        CancellationToken token)
    {
        var response = await SendWithRetryAsync<TModel>(action, token);

        return EnsureSuccessStatusCode<TModel>(response);
    }

    /// <summary>
    /// Returns whatever response the policy ends with, including a non-success status; only
    /// exceptions are logged and rethrown here.
    /// </summary>
    private async Task<HttpResponseMessage> SendWithRetryAsync<TModel>(
        Func<CancellationToken, Task<HttpResponseMessage>> action,
        CancellationToken token)
    {
        // For a closed type this is the full name, e.g.
        // Resto.Front.Api.FenviLix.Models.TerminalAuth.TerminalCredentials. It labels the log
        // lines and is passed as the Polly context operation key.
        var modelName = typeof(TModel).ToString();

        // Logged once per logical call, not once per retry attempt.
        _logger.LogInformation($"Send {modelName} request");

        try
        {
            // The policy decides how many attempts to make and which outcomes to retry; the lambda
            // ignores the Polly context and passes only the token on to the request.
            return await _policyProvider.HttpRetryPolicy.ExecuteAsync(
                (_, ct) => action(ct),
                new Polly.Context(modelName),
                token);
        }
        catch (Exception ex)
        {
            // Reached only when the policy gives up or the call is cancelled; the bare throw below
            // keeps the original exception and its stack trace.
            _logger.LogError(
                $"Request {modelName} failed after retries. Exception: {ex.GetType().Name}: {ex.Message}");

            throw;
        }
    }

    /// <summary>
    /// A 404 is first logged as "returned HTTP 404 (NotFound)", and then
    /// HttpResponseMessage.EnsureSuccessStatusCode throws; on a 2xx status the response is returned
    /// unchanged.
    /// </summary>
    private HttpResponseMessage EnsureSuccessStatusCode<TModel>(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
        {
            LogFailure<TModel>(response);
        }

        return response.EnsureSuccessStatusCode();
    }

    /// <summary>
    /// Writes both the numeric code and the enum name, together with the full type name of the
    /// model, so one log line is enough to identify the failing request.
    /// </summary>
    private void LogFailure<TModel>(HttpResponseMessage response) =>
        _logger.LogError($"Request {typeof(TModel)} returned HTTP {(int)response.StatusCode} ({response.StatusCode})");
}
