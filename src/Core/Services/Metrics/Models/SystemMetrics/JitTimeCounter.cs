/*
 * Wraps the JITPercentTime counter of the Jit category, which the publisher samples every 10
 * seconds. The counter is bound once to the process instance name that the provider supplies at
 * construction.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class JitTimeCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.Jit;
		public string Name => PerformanceCounterNames.JITPercentTime;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(10);

		/// <summary>
		/// A percentage over an interval: NextValue compares with the prior sample, so the first
		/// read returns 0 and later ones cover the time since the last read.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public JitTimeCounter(IInstanceNameProvider instanceNameProvider)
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
