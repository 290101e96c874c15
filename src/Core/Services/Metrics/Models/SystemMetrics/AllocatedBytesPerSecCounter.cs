/*
 * Wraps one performance counter, the Memory category's AllocatedBytesSec, for the publisher at a
 * 5-second interval. The instance name is taken once from the injected provider, and Dispose
 * releases the counter.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class AllocatedBytesPerSecCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.Memory;
		public string Name => PerformanceCounterNames.AllocatedBytesSec;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(5);

		/// <summary>
		/// NextValue computes each reading from the previous sample, so the first read of a rate
		/// gives 0, and each later read covers the time since the last one.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public AllocatedBytesPerSecCounter(IInstanceNameProvider instanceNameProvider)
		{
			string instanceName = instanceNameProvider.GetInstanceName();
			_performanceCounter = new (Category, Name, instanceName);
		}

		public void Dispose()
		{
			_performanceCounter?.Dispose();
		}
	}
}
