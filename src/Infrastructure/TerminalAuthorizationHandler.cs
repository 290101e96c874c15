/*
 * An HTTP message handler that attaches a bearer token from the token provider to each outgoing
 * request. On a 401 it discards that response, asks the provider for a token other than the
 * rejected one and sends the same request once more, returning the second response whatever its
 * status. Token failures that occur without cancellation surface as TerminalLoginFailedException.
 */
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    public sealed class TerminalAuthorizationHandler : DelegatingHandler
    {
        public TerminalAuthorizationHandler(ITokenProvider tokenProvider, IPluginLogger logger)
        {
            _tokenProvider = tokenProvider;
            _logger = logger;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var accessToken = await RequestTokenAsync(
                () => _tokenProvider.GetTokenAsync(cancellationToken),
                cancellationToken);
            var response = await SendWithTokenAsync(request, accessToken, cancellationToken);

            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                return response;
            }

            _logger.LogWarning(
                $"Request {request.Method} {request.RequestUri?.AbsolutePath} returned HTTP 401, " +
                "terminal will log in again");
            // Disposed before the resend so its connection is released; only the second response
            // reaches the caller.
            response.Dispose();

            var refreshedToken = await RequestTokenAsync(
                () => _tokenProvider.RefreshTokenAsync(accessToken, cancellationToken),
                cancellationToken);
            return await SendWithTokenAsync(request, refreshedToken, cancellationToken);
        }

        /// <summary>
        /// Any error from the token call becomes TerminalLoginFailedException unless the caller's
        /// token has been cancelled, in which case the original exception propagates unchanged.
        /// </summary>
        private static async Task<string> RequestTokenAsync(Func<Task<string>> getToken, CancellationToken cancellationToken)
        {
            try
            {
                return await getToken();
            }
            catch (Exception) when (!cancellationToken.IsCancellationRequested)
            {
                throw new TerminalLoginFailedException();
            }
        }

        private Task<HttpResponseMessage> SendWithTokenAsync(HttpRequestMessage request, string accessToken, CancellationToken cancellationToken)
        {
            // Overwrites any earlier Authorization header, so the resend carries the refreshed
            // token instead of the rejected one.
            request.Headers.Authorization = new AuthenticationHeaderValue(BearerScheme, accessToken);
            return base.SendAsync(request, cancellationToken);
        }

        private const string BearerScheme = "Bearer";
        private readonly ITokenProvider _tokenProvider;
        private readonly IPluginLogger _logger;
    }
}
