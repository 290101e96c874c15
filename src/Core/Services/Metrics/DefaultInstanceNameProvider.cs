using System;
using System.Diagnostics;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics
{
	/// <summary>
	/// Maps the current process to its "Process" performance-counter instance name, which the
	/// per-process counters below need to read this process rather than another.
	/// </summary>
	public sealed class DefaultInstanceNameProvider : IInstanceNameProvider
	{
		private readonly string _instanceName;

		public DefaultInstanceNameProvider()
		{
			// Resolved once at construction, because scanning every instance and reading each
			// one's ID is slow; every later call returns this cached value.
			_instanceName = GetInstanceNameInternal();
		}

		public string GetInstanceName()
		{
			return _instanceName;
		}

		/// <summary>
		/// Gets the instance name for the current process.
		/// </summary>
		private string GetInstanceNameInternal()
		{
			try
			{
				Process currentProcess = Process.GetCurrentProcess();
				PerformanceCounterCategory counterCategory = new PerformanceCounterCategory(PerformanceCounterCategories.Process);
				string[] instanceNames = counterCategory.GetInstanceNames();

				foreach (string instanceName in instanceNames)
				{
					try
					{
						// The final argument opens the counter read-only, so this scan can never
						// change counter data.
						using (PerformanceCounter processIdCounter = new PerformanceCounter(PerformanceCounterCategories.Process, "ID Process", instanceName, true))
						{
							// "ID Process" holds the process id, so a match identifies this
							// process even when several instances share the same executable name.
							if ((int)processIdCounter.NextValue() == currentProcess.Id)
							{
								return instanceName; // Instance name found
							}
						}
					}
					catch (InvalidOperationException)
					{
						// Skip instances without performance counters or with other issues
						continue;
					}
				}
			}
			catch (Exception)
			{
			}

			// Any failure while scanning, including a failure to list the category, ends up here
			// and returns an empty string.
			return string.Empty; // Return empty string if instance name is not found
		}
	}
}
