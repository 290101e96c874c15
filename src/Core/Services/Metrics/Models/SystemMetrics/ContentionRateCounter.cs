/*
 * Wraps the ContentionRate counter of the LocksAndThreads category at a 5-second interval. Because
 * the publisher passes only every ten seconds, in practice it is read about once per pass. The
 * instance comes from the provider at construction.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class ContentionRateCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.LocksAndThreads;
		public string Name => PerformanceCounterNames.ContentionRate;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(5);

		/// <summary>
		/// As a rate, it is computed against the previous NextValue call, so the first read gives 0
		/// and later reads cover the gap since the last read.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public ContentionRateCounter(IInstanceNameProvider instanceNameProvider)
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
