/*
 * Declares the members that every metric shares: a name and a log interval.
 */
using System;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts
{
    public interface IMetric
    {
        string Name { get; }

        TimeSpan LogInterval { get; }
    }
}
