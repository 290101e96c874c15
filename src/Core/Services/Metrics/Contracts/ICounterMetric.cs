/*
 * Declares a metric holding a long total, raised by one or changed by a given amount.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface ICounterMetric : IMetric
    {
        long Value { get; }

        void Increment();

        void Add(long value);
    }
}
