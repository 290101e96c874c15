/*
 * Sets the comment text stored for the guest with the given identifier.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager.Requests
{
    public sealed class UpdateGuestCommentRequest
    {
        public Guid GuestId { get; set; }
        public string Comment { get; set; } = null!;
    }
}
