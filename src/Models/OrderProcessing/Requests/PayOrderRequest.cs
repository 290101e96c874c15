using System;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Информация о списании
    /// </summary>
    public sealed class PayOrderRequest
    {
        /// <summary>
        /// Id заказа
        /// </summary>
        public Guid OrderId { get; set; }

        /// <summary>
        /// Данные о списании
        /// </summary>
        public WalletPayment Payment { get; set; }

        /// <summary>
        /// Id транзакции в ДХ
        /// </summary>
        public Guid TransactionId { get; set; }
    }
}
