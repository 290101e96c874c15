using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Прерывает заказ. Метод нужен для очистки кэшируемых данных по заказу, если заказ не был выбит на кассе.
    /// </summary>
    public sealed class AbortOrderRequest
    {
        /// <summary>
        /// Внутренний идентификатор заказа
        /// </summary>
        public Guid OrderId { get; set; }
    }
}
