/*
 * Wraps the GCPercentTime counter of the Memory category, which the publisher samples every 10
 * seconds. The counter is created once, for the instance name that the provider gives at
 * construction, and freed in Dispose.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class GcTimeCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.Memory;
		public string Name => PerformanceCounterNames.GCPercentTime;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(10);

		/// <summary>
		/// NextValue derives this from the previous sample, so the first read yields 0, and each
		/// later read spans the time since the prior read.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public GcTimeCounter(IInstanceNameProvider instanceNameProvider)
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
