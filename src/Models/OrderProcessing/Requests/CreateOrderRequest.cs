using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Описывает опции создания заказа в лояльности
    /// </summary>
    public sealed class CreateOrderRequest
    {
        /// <summary>
        /// Описание заказа.
        /// </summary>
        public Order Order { get; set; }
        
        /// <summary>
        /// Описание доставки, если задано
        /// </summary>
        public OrderProcessing.Delivery Delivery { get; set; }
        
        /// <summary>
        /// Идентификатор сущности в лояльности, соотвествующей кассиру
        /// </summary>
        public string CrmId { get; set; }

        /// <summary>
        /// Идентификатор гостя в системе лояльности
        /// </summary>
        public Guid GuestId { get; set; }
    }
}
