/*
 * Declares a metric holding a DateTimeOffset, which SetValue replaces as a whole.
 */
using System;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IDateMetric : IMetric
    {
        DateTimeOffset Date { get; }

        void SetValue(DateTimeOffset date);
    }
}
