using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Запрос доступных к списанию бонусов
    /// </summary>
    public sealed class GetGuestAvailableBonusesRequest
    {
        /// <summary>
        /// Id заказа в braratro
        /// </summary>
        public Guid OrderId { get; set; }
    }
}
