/*
 * Asks for the full details of a guest by the guest's identifier.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class GetGuestInfoRequest
    {
        public Guid GuestId { get; set; }
    }
}
