using System;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing
{
    /// <summary>
    /// Описывает информацию о доставке заказа
    /// </summary>
    public sealed class Delivery
    {
        /// <summary>
        /// Идентификатор доставки
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Дата создания доставки
        /// </summary>
        public DateTimeOffset Date { get; set; }
        
        /// <summary>
        /// Тип доставки
        /// </summary>
        public DeliveryType Type { get; set; }

        /// <summary>
        /// Адрес доставки
        /// </summary>
        public Address Address { get; set; }
        
        /// <summary>
        /// Источник заказа на доставке
        /// </summary>
        public string SourceKey { get; set; }

        /// <summary>
        /// Источник маркетинга заказа на доставке
        /// </summary>
        public string MarketingSource { get; set; }

        /// <summary>
        /// Статус доставки
        /// </summary>
        public DhDeliveryStatus? DeliveryStatus { get; set; }

        /// <summary>
        /// Запланированная дата доставки
        /// </summary>
        public DateTimeOffset? PlannedDeliveryDate { get; set; }
        /// <summary>
        /// Дата отображаемая пользователю
        /// </summary>

        public DateTimeOffset ExpectedDeliveryTime { get; set; }

        /// <summary>
        /// Фактическая дата доставки
        /// </summary>
        public DateTimeOffset? ActualDeliveryDate { get; set; }

        /// <summary>
        /// Номер доставки
        /// </summary>
        public int Number { get; set; }
    }
}
