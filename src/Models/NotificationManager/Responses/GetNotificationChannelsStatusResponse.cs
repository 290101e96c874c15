/*
 * Maps each notification channel name to a true or false status.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.NotificationManager.Responses
{
    public sealed class GetNotificationChannelsStatusResponse
    {
        public Dictionary<string, bool> NotificationChannelsStatus { get; set; } = null!;
    }
}
