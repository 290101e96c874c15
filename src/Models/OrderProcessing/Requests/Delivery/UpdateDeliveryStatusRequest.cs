using System;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.Delivery
{
    /// <summary>
    /// Данные для обновления статуса заказа доставки.
    /// </summary>
    public sealed class UpdateDeliveryStatusRequest
    {
        /// <summary>
        /// Идентификатор заказа braratro.
        /// </summary>
        public Guid OrderId { get; set; }

        /// <summary>
        /// Статус доставки.
        /// </summary>
        public DhDeliveryStatus DeliveryStatus { get; set; }

        /// <summary>
        /// Фактическое время доставки.
        /// </summary>
        public DateTimeOffset? ActualDeliveryTime { get; set; }
        
        /// <summary>
        /// Новое ожидаемое время доставки.
        /// </summary>
        public DateTimeOffset? ExpectedDeliveryDate { get; set; }
    }
}
