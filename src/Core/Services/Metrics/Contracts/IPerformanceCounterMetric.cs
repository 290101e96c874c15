/*
 * Declares a metric that has a category and a float value, and that its owner must dispose.
 */
using System;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IPerformanceCounterMetric : IMetric, IDisposable
    {
        string Category { get; }

        float Value { get; }
    }
}
