/*
 * Holds per-order state as a plain mutable set of auto-properties with no logic: identifiers,
 * order and delivery statuses, delivery times, flags and guest details.
 */
using System;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    public sealed class PluginData
    {
        public string CrmId { get; set; }
        public Guid OrderId { get; set; }
        public Guid DeliveryId { get; set; }
        public Guid TransactionId { get; set; }
        public OrderStatus Status { get; set; }
        public DeliveryStatus DeliveryStatus { get; set; }
        public DateTime ExpectedDeliverTime { get; set; }
        /// <summary>
        /// Nullable, so an unset actual time stays distinct; an unassigned ExpectedDeliverTime
        /// instead reads as DateTime.MinValue.
        /// </summary>
        public DateTime? ActualDeliverTime { get; set; }
        public bool HasProblem { get; set; }
        public bool IsAlreadyCreated { get; set; }
        public int OrderHash { get; set; }
        public GuestInfo GuestInfo { get; set; }
        public bool IsTableOrder { get; set; }
        public bool IsExternalOrder { get; set; }
    }
}
