/*
 * One consent of a guest: which consent type, and whether the guest accepted it.
 */
using Resto.Front.Api.FenviLix.Models.GuestManager.Enums;

namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class ConsentDto
    {
        public ConsentType ConsentType { get; set; }
        public bool IsAccepted { get; set; }
    }
}
