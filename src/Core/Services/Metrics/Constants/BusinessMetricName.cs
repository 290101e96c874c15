/*
 * String names under which the two business metrics are published and stored.
 */
namespace Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants
{
	public static class BusinessMetricName
	{
		public static string LastOrderCreatedDate = "last_order_created_date";
		public static string OfflineDurationTotal = "offline_duration_total_sec";
	}
}
