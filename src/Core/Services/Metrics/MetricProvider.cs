/*
 * Indexes the registered metrics by Name once, at construction, then answers lookups by name with
 * the metric cast to the requested type. A lookup returns null when no metric has that name, and
 * also when the metric exists but is of another type.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics
{
	public sealed class MetricProvider : IMetricProvider
	{
		private readonly IDictionary<string, IMetric> _metricByName;

		public MetricProvider(IEnumerable<IMetric> allMetrics)
		{
			// Two metrics with the same Name make ToDictionary throw, so construction fails.
			_metricByName = allMetrics.ToDictionary(metric => metric.Name, metric => metric);
		}

		public IManagedCounterMetric? GetManagedCounter(string counterName)
		{
			if (!_metricByName.TryGetValue(counterName, out var metric))
			{
				return null;
			}

			if (metric is not IManagedCounterMetric counter)
			{
				return null;
			}

			return counter;
		}

		public TMetric? GetMetricByName<TMetric>(string metricName) where TMetric : class
		{
			if (!_metricByName.TryGetValue(metricName, out var metric))
			{
				return null;
			}

			if (metric is not TMetric castedMetric)
			{
				return null;
			}

			return castedMetric;
		}
	}
}
