using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Информация о обновлении заказа
    /// </summary>
    public sealed class UpdateOrderRequest
    {
        /// <summary>
        /// Описание обновленного заказа
        /// </summary>
        public Order Order { get; set; }

        /// <summary>
        /// Описание обновленной доставки
        /// </summary>
        public OrderProcessing.Delivery Delivery { get; set; }

        /// <summary>
        /// Идентификатор СРМ сущности в braratroDigital
        /// </summary>
        public string CrmId { get; set; }

        /// <summary>
        /// Идентификатор выбранного гостя
        /// </summary>
        public Guid? GuestId { get; set; }

        /// <summary>
        /// Перечень выбранных наград
        /// </summary>
        public RewardDto[] SelectedRewards { get; set; }
    }
}
