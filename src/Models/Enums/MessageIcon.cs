/*
 * Lists message icon kinds. None is 0, so an unset value reads as None.
 */
namespace Resto.Front.Api.FenviLix.Models.Enums
{
    public enum MessageIcon
    {
        None = 0,

        Error = 1,

        Accepted = 2,
    }
}
