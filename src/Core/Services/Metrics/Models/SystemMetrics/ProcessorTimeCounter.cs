/*
 * Wraps the ProcessorTime counter of the Process category at a 5-second interval. With the
 * publisher passing every ten seconds, in practice it is sampled once per pass. The process
 * instance is resolved by the provider at construction.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class ProcessorTimeCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;
		
		public string Category => PerformanceCounterCategories.Process;
		public string Name => PerformanceCounterNames.ProcessorTime;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(5);

		/// <summary>
		/// NextValue measures against the previous sample, so the first read gives 0 and each later
		/// one averages over the time since the last read.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public ProcessorTimeCounter(IInstanceNameProvider instanceNameProvider)
		{
			string instanceName = instanceNameProvider.GetInstanceName();
			_performanceCounter = new(Category, Name, instanceName);
		}
		
		public void Dispose()
		{
			_performanceCounter?.Dispose();
		}
	}
}
