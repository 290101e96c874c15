/*
 * Asks for the status of notification channels, with an optional CRM id.
 */
namespace Resto.Front.Api.FenviLix.Models.NotificationManager.Requests
{
    public sealed class GetNotificationChannelsStatusRequest
    {
        public string? CrmId { get; set; }
    }
}
