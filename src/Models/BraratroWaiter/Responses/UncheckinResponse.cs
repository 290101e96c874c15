/*
 * Uncheckin response that adds nothing to the base, so only the optional waiter message comes
 * back.
 */
using Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses.Base;
// ReSharper disable IdentifierTypo

namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses
{
    public sealed class UncheckinResponse : BaseResponse
    {

    }
}
