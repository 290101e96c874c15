/*
 * Keeps a running total of offline seconds, published as a counter every 60 seconds. Increment
 * adds one configured minimum ping interval, and Add adds any positive amount.
 */
using System;
using System.Threading;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;
using Resto.Front.Api.FenviLix.Properties;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.BusinessMetrics
{
	public sealed class OfflineDurationTotalMetric : IBusinessMetric, ICounterMetric
	{
		private long _value;

		public string Name => BusinessMetricName.OfflineDurationTotal;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(60);

		public long Value => _value;

		public void Increment()
		{
			Add(Settings.Default.MinPingIntervalSec);
		}

		public void Add(long value)
		{
			// Zero and negative amounts throw, so callers can only add time.
			if (value <= 0)
			{
				throw new ArgumentOutOfRangeException(nameof(value));
			}

			// The addition is atomic, so concurrent callers lose no amounts.
			Interlocked.Add(ref _value, value);
		}
	}
}
