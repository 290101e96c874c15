/*
 * Guests found by a search, each in the short BaseGuestInfo form, in a list that may hold none or
 * many.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.GuestManager.Responses
{
    public sealed class GetBaseGuestInfoResponse
    {
        public List<BaseGuestInfo> FoundGuests { get; set; } = null!;
    }
}
