/*
 * One client wallet: its identifier, display name and decimal balance.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.BraratroWaiter
{
    public sealed class ClientWallet
    {
        public Guid Id { get; set; }
        public string Name { get; set; } = null!;
        public decimal Balance { get; set; }
    }
}
