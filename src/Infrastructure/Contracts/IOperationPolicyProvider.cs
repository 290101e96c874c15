/*
 * Exposes one Polly async policy that wraps calls returning HttpResponseMessage.
 */
using Polly;
using System.Net.Http;

namespace Resto.Front.Api.FenviLix.Infrastructure.Contracts
{
    public interface IOperationPolicyProvider
    {
        IAsyncPolicy<HttpResponseMessage> HttpRetryPolicy { get; }
    }
}
