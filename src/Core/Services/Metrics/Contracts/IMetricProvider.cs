/*
 * Declares a lookup of a metric by name, returned as a reference type the caller chooses, and a
 * separate lookup for managed counters.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IMetricProvider
    {
        TMetric GetMetricByName<TMetric>(string metricName)
            where TMetric: class;

        IManagedCounterMetric GetManagedCounter(string counterName);
    }
}
