using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Which notification channels (SMS, VK, ...) are enabled for the organization.
    /// </summary>
    public sealed class NotificationChannelsInfo
    {
        public Dictionary<string, bool> NotificationChannelsStatus { get; set; }
    }
}
