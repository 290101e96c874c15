/*
 * A product given for free, by its code, with the sizes in which it may be given.
 */
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class FreeProduct
    {
        public string Code { get; set; } = null!;

        public IReadOnlyCollection<string> Sizes { get; set; } = null!;
    }
}
