/*
 * Lists the choices after a phone search. Cancel is 0, so an unset value means cancel.
 */
namespace Resto.Front.Api.FenviLix.Models.Enums
{
    public enum PhoneSearchResultAction
    {
        Cancel = 0,

        AddGuestByPhoneNumber = 1,

        AddGuestBySmsCode = 2,

        AddGuestByVkCode = 3,
    }
}
