/*
 * Lists action outcomes. None is 0, so an unset field reads as None.
 */
namespace Resto.Front.Api.FenviLix.Models.Enums
{
    public enum ActionResult
    {
        None = 0,

        Cancel = 1,

        AddGuest = 2,

        SearchGuestByPhone4LastDigits = 3,

        AddRewards = 4,

        DeleteGuest = 5,
    }
}
