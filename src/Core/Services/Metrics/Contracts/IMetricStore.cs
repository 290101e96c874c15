/*
 * Declares asynchronous storage of MetricLog records through a setup call, a store call and a read
 * that returns the stored entries as a list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Models;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IMetricStore
    {
        Task InitializeMetricStoreAsync();

        Task StoreMetricAsync(MetricLog metric);

        Task<List<MetricLog>> GetStoredMetrics();
    }
}
