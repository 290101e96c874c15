/*
 * Lists guest states. An unset value reads as Registered, which is 0.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public enum GuestStatus
    {
        Registered = 0,

        Deleted = 1,

        Restored = 2,
    }
}
