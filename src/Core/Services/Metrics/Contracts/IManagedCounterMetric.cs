/*
 * Extends the counter metric with Decrement, so its value can also step down.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IManagedCounterMetric : ICounterMetric, IMetric
    {
        void Decrement();
    }
}
