/*
 * Adds two headers to every request that passes through this handler, then hands the request to
 * the inner handler: CrmId with the value given at construction and CorrelationId with a new
 * random GUID.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Infrastructure;

public sealed class CustomHeaderHandler : DelegatingHandler
{
    private readonly CrmId _crmId;

    public CustomHeaderHandler(CrmId crmId)
    {
        _crmId = crmId;
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
        CancellationToken cancellationToken)
    {
        request.Headers.Add("CrmId", _crmId.Value);
        request.Headers.Add("CorrelationId", Guid.NewGuid().ToString());
        return await base.SendAsync(request, cancellationToken);
    }
}
