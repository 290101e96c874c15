/*
 * One metric sample: its name, a UTC round-trip timestamp string and a boxed value. It is stored
 * as a JSON line.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Models
{
	public sealed class MetricLog
	{
		public string MetricName { get; }
		public string Timestamp { get; }
		public object Value { get; }

		public MetricLog(string metricName, string timestamp, object value)
		{
			MetricName = metricName;
			Timestamp = timestamp;
			Value = value;
		}
	}
}
