using System;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Запрос на отмену списаний в ДХ
    /// </summary>
    public sealed class CancelPaymentRequest
    {
        /// <summary>
        /// Id Заказа в braratro
        /// </summary>
        public Guid OrderId { get; set; }
        /// <summary>
        /// Id транзакции в ДХ
        /// </summary>
        public Guid TransactionId { get; set; }

    }
}
