using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Request to remove guest from order
    /// </summary>
    public sealed class RemoveGuestFromOrderRequest
    {
        /// <summary>
        /// Braratro order identifier
        /// </summary>
        public Guid OrderId { get; set; }
    }
}
