using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Вознаграждение за заказ
    /// </summary>
    public sealed class RewardDto
    {
        /// <summary>
        /// Внутренний идентификатор вознаграждения
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Внутренний идентификатор позиции в заказе  
        /// </summary>
        public Guid OrderItemPositionId { get; set; }
    }
}
