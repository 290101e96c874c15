/*
 * Wraps the MethodsJitted counter of the Jit category, which the publisher samples once a minute.
 * The counter is tied at construction to the instance name resolved by the provider, and Dispose
 * frees it.
 */
using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.SystemMetrics
{
	internal sealed class MethodsJittedCounter : IPerformanceCounterMetric
	{
		private readonly PerformanceCounter _performanceCounter;

		public string Category => PerformanceCounterCategories.Jit;
		public string Name => PerformanceCounterNames.MethodsJitted;

		public TimeSpan LogInterval { get; } = TimeSpan.FromSeconds(60);

		/// <summary>
		/// Value is not cached: each access goes to NextValue, so it reports the counter as it
		/// stands at the moment of the read.
		/// </summary>
		public float Value => _performanceCounter.NextValue();

		public MethodsJittedCounter(IInstanceNameProvider instanceNameProvider)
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
