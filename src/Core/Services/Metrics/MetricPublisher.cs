/*
 * Runs as a hosted background loop that samples each registered metric on its own interval and
 * hands each sample to the metric store as a timestamped record. A pass runs about every ten
 * seconds. Each metric keeps its next due time, and a pass reads only the metrics that are due.
 * The value is chosen by metric kind before it is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;

namespace Resto.Front.Api.FenviLix.Core.Services.Metrics
{
	public sealed class MetricPublisher : BackgroundService
	{
		private static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

		private readonly IReadOnlyList<IMetric> _allMetrics;
		private readonly Dictionary<IMetric, DateTime> _nextRunByMetric;
		private readonly IMetricStore _metricStore;
		private readonly IPluginLogger _logger;

		public MetricPublisher(IPluginLogger logger, IEnumerable<IMetric> metrics, IMetricStore metricStore)
		{
			_logger = logger;
			_allMetrics = metrics.ToList()
				.AsReadOnly();
			// Every metric starts out due, so the first pass writes all of them.
			_nextRunByMetric = _allMetrics.ToDictionary(metric => metric, _ => DateTime.UtcNow);
			_metricStore = metricStore;
		}

		protected override async Task ExecuteAsync(CancellationToken stoppingToken)
		{
			_logger.LogInformation("Start collecting metrics...");

			while (!stoppingToken.IsCancellationRequested)
			{
				try
				{
					DateTime now = DateTime.UtcNow;

					foreach (var metric in _allMetrics)
					{
						// A metric that is not yet due waits for a later pass, so its real spacing
						// is rounded up to whole passes: a 5-second metric is taken once per pass.
						if (_nextRunByMetric[metric] > now)
						{
							continue;
						}

						// Собираем метрику
						await WriteMetricAsync(metric);

						// The due time counts from the start of the pass, not from when the write
						// finished. An exception thrown earlier in the pass leaves this unset, so
						// that metric is tried again on the next pass.
						_nextRunByMetric[metric] = now + metric.LogInterval;
					}

					await Task.Delay(Interval, stoppingToken);
				}
				catch (OperationCanceledException)
				{
					// Обработка отмены задачи (если программа завершает работу)
				}
				catch (Exception ex)
				{
					// A failure inside one pass is logged, and the loop carries on with the next
					// pass after the usual delay.
					_logger.LogError("Error while logging metric", ex);
					await Task.Delay(Interval, stoppingToken);
				}
			}
		}

		private async Task WriteMetricAsync(IMetric metric)
		{
			object? metricValue;

			// The first matching case wins, so a metric that implements several of these
			// interfaces is read as the earliest one.
			switch (metric)
			{
				// Для счетчиков
				case ICounterMetric counterMetric:
				{
					metricValue = counterMetric.Value;
					break;
				}
				case IGaugeMetric gaugeMetric:
				{
					metricValue = gaugeMetric.Value;
					break;
				}
				// Для PerfCounter, например CPU counter
				case IPerformanceCounterMetric perfCounterMetric:
				{
					metricValue = perfCounterMetric.Value;
					break;
				}
				// Для дат
				case IDateMetric dateMetric:
				{
					// A default date means the value was never set, so nothing is written for it.
					if (dateMetric.Date == default)
					{
						return;
					}

					metricValue = dateMetric.Date;
					break;
				}
				default:
				{
					return;
				}
			}

			// The timestamp is the UTC time of the write in round-trip format, not the time the
			// value was produced.
			var metricLog = new Models.MetricLog(metric.Name, DateTime.UtcNow.ToString("o"), metricValue);
			await _metricStore.StoreMetricAsync(metricLog);
		}
	}
}
