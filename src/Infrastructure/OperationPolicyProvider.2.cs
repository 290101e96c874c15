/*
 * Part of the provider that holds the HTTP retry policy. The policy is built once in the
 * constructor and exposed through a read-only property. This part supplies a recursive check that
 * decides whether an exception is a transient network failure, plus the fixed HTTP status codes
 * and back-off delays for retries.
 */
using Polly;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Threading.Tasks;
using Resto.Front.Api.FenviLix.Core;
using System.Collections.Immutable;
using System.IO;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    /// <summary>
    /// Поставщик политик для операций.
    /// </summary>
    internal sealed partial class OperationPolicyProvider : IOperationPolicyProvider
    {
        /// <inheritdoc/>
        public IAsyncPolicy<HttpResponseMessage> HttpRetryPolicy { get; }

        /// <summary>
        /// Код <see cref="HttpStatusCode"/> для статуса повторной попытки "TooManyRequests".
        /// </summary>
        private const int TooManyRequestsHttpStatusCode = 429;
        private const string HttpRetryPolicyKey = "HttpRetryPolicy";


        /// <summary>
        /// Инициализировать новый экземпляр <see cref="OperationPolicyProvider"/>.
        /// </summary>
        /// <param name="logger"> 
        /// Сервис логгирования, предоставляющий возможность записи в журнал ошибки и
        /// информационные сообщения.
        /// </param>
        public OperationPolicyProvider(IPluginLogger logger)
        {
            // Built once per provider instance and shared by every caller of the property.
            this.HttpRetryPolicy = CreateHttpRetryPolicy(logger);
        }

        /// <summary>
        /// Walks the InnerException chain until a known type matches, and a null at the end gives
        /// false. Example: an outer exception wrapping a WebException with NameResolutionFailure
        /// does not match at the top, so the call recurses to the inner exception and returns true.
        /// </summary>
        private static bool ShouldRetryHttpRequestOnNetworkError(Exception ex)
        {
            if (ex is null) 
                return false;

            if (ex is SocketException)
                return true;

            // Must come before the OperationCanceledException rule, because TaskCanceledException
            // derives from it. Swapping the two would stop retries for HttpClient timeouts.
            if (ex is TaskCanceledException)
                return true;

            // Any other WebException status returns false at once, without checking its inner
            // exceptions.
            if (ex is WebException webException)
            {
                return webException.Status == WebExceptionStatus.ConnectFailure ||
                       webException.Status == WebExceptionStatus.NameResolutionFailure ||
                       webException.Status == WebExceptionStatus.ProxyNameResolutionFailure ||
                       webException.Status == WebExceptionStatus.Timeout;
            }

            if (ex is IOException)
                return true;

            if (ex is AuthenticationException)
                return true;


            // Операция была отменена ПО СВОЕЙ ЛОГИКЕ, не ретраим её!
            if (ex is OperationCanceledException)
                return false;

            // Проверяем внутренние исключения.
            return ShouldRetryHttpRequestOnNetworkError(ex.InnerException);
        }

        /// <summary>
        /// Covers the codes 408, 429, 500, 502, 503 and 504.
        /// </summary>
        private static readonly ImmutableArray<int> RetryHttpStatusCodes = ImmutableArray.Create(
            (int)HttpStatusCode.RequestTimeout,
            TooManyRequestsHttpStatusCode,
            (int)HttpStatusCode.InternalServerError,
            (int)HttpStatusCode.BadGateway,
            (int)HttpStatusCode.ServiceUnavailable,
            (int)HttpStatusCode.GatewayTimeout);

        /// <summary>
        /// Three waits that double each time, 1s, 2s and 4s, for 7 seconds in all.
        /// </summary>
        private static readonly ImmutableArray<TimeSpan> RetryDelays = ImmutableArray.Create(
                TimeSpan.FromSeconds(1),
                TimeSpan.FromSeconds(2),
                TimeSpan.FromSeconds(4));
    }
}
