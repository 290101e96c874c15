/*
 * A combo category, given by its identifier and name.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    public sealed class ComboCategory
    {
        public Guid Id { get; set; }

        public string Name { get; set; } = null!;
    }
}
