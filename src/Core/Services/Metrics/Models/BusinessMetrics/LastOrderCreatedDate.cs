/*
 * Holds the creation time of the most recent order as a date metric that the publisher samples
 * every 60 seconds. Until SetValue is first called, Date stays default, and the publisher writes
 * nothing for it. Reads and writes share one lock because DateTimeOffset is a multi-field struct.
 */
using System;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.BusinessMetrics
{
	public sealed class LastOrderCreatedDate : IBusinessMetric, IDateMetric
	{
		private readonly object _lock = new object();
		private DateTimeOffset _date;

		public DateTimeOffset Date
		{
			get
			{
				lock (_lock)
				{
					return _date;
				}
			}
		}
		public string Name => BusinessMetricName.LastOrderCreatedDate;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(60);

		public void SetValue(DateTimeOffset date)
		{
			// Date reads under the same lock, so it never sees half of a write.
			lock (_lock)
			{
				_date = date;
			}
		}
	}
}
