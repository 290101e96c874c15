using System;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.BusinessMetrics
{
	/// <summary>
	/// Holds the creation time of the latest order. The value is only published once a date has
	/// been set.
	/// </summary>
	public sealed class LastOrderCreatedDate : IBusinessMetric, IDateMetric
	{
		private readonly object _lock = new object();
		private DateTimeOffset _date;

		public DateTimeOffset Date => _date;
		public string Name => BusinessMetricName.LastOrderCreatedDate;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(60);

		public void SetValue(DateTimeOffset date)
		{
			// The lock covers writes only; Date reads _date without taking the lock.
			lock (_lock)
			{
				_date = date;
			}
		}
	}
}
