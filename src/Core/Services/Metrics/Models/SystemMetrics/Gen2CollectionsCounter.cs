/*
 * Wraps the Gen2Collections counter of the Memory category, which the publisher samples once a
 * minute. The instance name is fixed at construction from the provider, and Dispose releases the
 * underlying counter.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class Gen2CollectionsCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.Memory;
		public string Name => PerformanceCounterNames.Gen2Collections;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(60);

		/// <summary>
		/// Each access samples the counter again through NextValue. Nothing is cached, so two reads
		/// in a row may differ.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public Gen2CollectionsCounter(IInstanceNameProvider instanceNameProvider)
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
