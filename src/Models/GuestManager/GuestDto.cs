/*
 * Full guest profile: names, phone, birth date, comment, current balance, rank and consents.
 */
using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class GuestDto
    {
        public Guid Id { get; set; }
        public string FirstName { get; set; } = null!;
        public string LastName { get; set; } = null!;
        public string MiddleName { get; set; } = null!;
        public string PhoneNumber { get; set; } = null!;
        /// <summary>
        /// Nullable, so an unknown birth date stays null instead of a default date.
        /// </summary>
        public DateTimeOffset? BirthDate { get; set; }
        public string Comment { get; set; } = null!;
        public decimal CurrentBalance { get; set; }
        public RankInfo Rank { get; set; } = null!;
        /// <summary>
        /// Starts as null, so it must be filled before it is iterated.
        /// </summary>
        public List<ConsentDto> Consents { get; set; } = null!;
    }
}
