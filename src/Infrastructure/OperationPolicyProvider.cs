/*
 * Holds the HTTP retry policy, built once from the logger at construction and exposed through
 * HttpRetryPolicy, together with the rules a retry decision can draw on: which exceptions count as
 * transient network errors, which HTTP status codes are retryable and a fixed list of three
 * back-off delays that double each time.
 */
using Polly;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using System;
using System.Collections.Immutable;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    internal sealed partial class OperationPolicyProvider : IOperationPolicyProvider
    {
        public IAsyncPolicy<HttpResponseMessage> HttpRetryPolicy { get; }

        public OperationPolicyProvider(IPluginLogger logger)
        {
            HttpRetryPolicy = CreateHttpRetryPolicy(logger);
        }

        private const int TooManyRequestsHttpStatusCode = 429;
        private const string HttpRetryPolicyKey = "HttpRetryPolicy";
        /// <summary>
        /// Walks the exception and its InnerException chain until a known type decides, and null
        /// ends the walk with false; for example an HttpRequestException wrapping a SocketException
        /// returns true on the second step. Order matters: TaskCanceledException derives from
        /// OperationCanceledException, so it is accepted before the later check that rejects other
        /// cancellations.
        /// </summary>
        private static bool ShouldRetryHttpRequestOnNetworkError(Exception? ex)
        {
            if (ex == null)
            {
                return false;
            }

            if (ex is SocketException)
            {
                return true;
            }

            if (ex is TaskCanceledException)
            {
                return true;
            }

            // A WebException decides by its Status alone; any other status returns false without
            // looking at inner exceptions.
            if (ex is WebException webException)
            {
                return webException.Status == WebExceptionStatus.ConnectFailure ||
                    webException.Status == WebExceptionStatus.NameResolutionFailure ||
                    webException.Status == WebExceptionStatus.ProxyNameResolutionFailure ||
                    webException.Status == WebExceptionStatus.Timeout;
            }

            if (ex is System.IO.IOException)
            {
                return true;
            }

            if (ex is System.Security.Authentication.AuthenticationException)
            {
                return true;
            }

            if (ex is OperationCanceledException)
            {
                return false;
            }

            return ShouldRetryHttpRequestOnNetworkError(ex.InnerException);
        }
        private static readonly ImmutableArray<int> RetryHttpStatusCodes =
            ImmutableArray.Create(
                (int)HttpStatusCode.RequestTimeout,
                TooManyRequestsHttpStatusCode,
                (int)HttpStatusCode.InternalServerError,
                (int)HttpStatusCode.BadGateway,
                (int)HttpStatusCode.ServiceUnavailable,
                (int)HttpStatusCode.GatewayTimeout);
        private static readonly ImmutableArray<TimeSpan> RetryDelays =
                ImmutableArray.Create(
                    TimeSpan.FromSeconds(1),
                    TimeSpan.FromSeconds(2),
                    TimeSpan.FromSeconds(4));
    }
}
