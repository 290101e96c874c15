/*
 * Builds the Polly policy that retries failed HTTP requests and logs each retry. The policy
 * carries HttpRetryPolicyKey as its PolicyKey.
 */
using System.Linq;
using System.Net.Http;
using Polly;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    internal sealed partial class OperationPolicyProvider
    {
        /// <summary>
        /// Retries transient network errors and the listed status codes after each of the delays.
        /// </summary>
        private static IAsyncPolicy<HttpResponseMessage> CreateHttpRetryPolicy(IPluginLogger logger)
        {
            // The warning shows the exception message when one was thrown, otherwise the numeric
            // status code. Once RetryDelays runs out, Polly hands back the last response or
            // rethrows the last exception.
            return Policy<HttpResponseMessage>
                .Handle<System.Exception>(ShouldRetryHttpRequestOnNetworkError)
                .OrResult(response => RetryHttpStatusCodes.Contains((int)response.StatusCode))
                .WaitAndRetryAsync(RetryDelays, (outcome, delay, attempt, context) =>
                    logger.LogWarning(
                        $"Request {context.OperationKey} failed " +
                        $"({outcome.Exception?.Message ?? ((int)outcome.Result.StatusCode).ToString()}), " +
                        $"retry {attempt} in {delay.TotalSeconds} s"))
                .WithPolicyKey(HttpRetryPolicyKey);
        }
    }
}
