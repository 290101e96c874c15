/*
 * Wraps the QueueLength counter of the LocksAndThreads category at a 5-second interval, which the
 * ten-second publisher pass turns into about one read per pass. The instance name is resolved once
 * by the provider, at construction.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class QueueLengthCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.LocksAndThreads;
		public string Name => PerformanceCounterNames.QueueLength;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(5);

		/// <summary>
		/// Each access is a new NextValue sample, taken at the moment the publisher builds the
		/// record.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public QueueLengthCounter(IInstanceNameProvider instanceNameProvider)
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
