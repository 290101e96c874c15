/*
 * Pays the given sum from the wallet identified by WalletId.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class WalletPayment
    {
        public Guid WalletId { get; set; }
        public decimal Sum { get; set; }
    }
}
