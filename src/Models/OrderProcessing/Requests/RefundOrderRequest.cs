using System;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Запрос на возврат бонусов
    /// </summary>
    public sealed class RefundOrderRequest
    {
        /// <summary>
        /// Id заказа
        /// </summary>
        public Guid OrderId { get; set; }
        /// <summary>
        /// Id транзакции списания бонусов за заказ
        /// </summary>
        public Guid TransactionId { get; set; }
        
    }
}
