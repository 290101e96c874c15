/*
 * Short guest record for search results: identifier, phone number and three name parts.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class BaseGuestInfo
    {
        public Guid Id { get; set; }
        public string PhoneNumber { get; set; } = null!;
        public string FirstName { get; set; } = null!;
        public string LastName { get; set; } = null!;
        public string MiddleName { get; set; } = null!;
    }
}
