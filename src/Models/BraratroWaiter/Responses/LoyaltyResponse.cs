/*
 * Loyalty response that extends the base with suggestion texts, product SKUs and the client's
 * wallets.
 */
using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses.Base;

namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses
{
    public sealed class LoyaltyResponse : BaseResponse
    {
        /// <summary>
        /// All three lists start as null, so they must be filled before anyone reads them.
        /// </summary>
        public List<string> Suggestions { get; set; } = null!;
        public List<string> ProductSKUs { get; set; } = null!;
        public List<ClientWallet> UserWallets { get; set; } = null!;
    }
}
