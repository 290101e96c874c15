/*
 * Asks for a code to be sent through VK to a guest; the CRM id is optional.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class VkSendCodeRequest
    {
        public Guid GuestId { get; set; }
        public string? CrmId { get; set; }
    }
}
