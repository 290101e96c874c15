/*
 * Wraps the LogicalThreads counter of the LocksAndThreads category, which the publisher samples
 * every 30 seconds. The counter is opened at construction for the instance name from the provider
 * and released in Dispose.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class LogicalThreadsCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.LocksAndThreads;
		public string Name => PerformanceCounterNames.LogicalThreads;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(30);

		/// <summary>
		/// Every access calls NextValue and so takes a new sample. The publisher reads it only once
		/// for each record it writes.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public LogicalThreadsCounter(IInstanceNameProvider instanceNameProvider)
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
