/*
 * Declares a metric holding a double, which SetValue sets directly.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IGaugeMetric : IMetric
    {
        double Value { get; }

        void SetValue(double value);
    }
}
