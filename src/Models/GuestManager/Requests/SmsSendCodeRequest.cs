/*
 * Asks for an SMS code to be sent to the guest with this identifier.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class SmsSendCodeRequest
    {
        public Guid GuestId { get; set; }
    }
}
