/*
 * Wraps the BytesInAllHeaps counter of the Memory category, which the publisher samples every 10
 * seconds. The counter is bound at construction to the instance name that the provider resolves
 * for this process.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class BytesInAllHeapsCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.Memory;
		public string Name => PerformanceCounterNames.BytesInAllHeaps;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(10);

		/// <summary>
		/// Each read takes a fresh sample through NextValue, so every access to Value is a new
		/// measurement rather than a cached one.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public BytesInAllHeapsCounter(IInstanceNameProvider instanceNameProvider)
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
