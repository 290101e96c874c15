using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses.Base;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses
{
    /// <summary>
    /// Результат запроса на создание заказа доставки в PridaRo
    /// </summary>
    public sealed class CreateDeliveryOrderResponse
    {
        /// <summary>
        /// Информация о применении вознаграждений к заказу или отдельным продуктам
        /// </summary>
        public IReadOnlyCollection<AppliedRewardDto> AppliedRewards { get; set; }

        /// <summary>
        /// Bonus amount from the service; null when it is not reported.
        /// </summary>
        public decimal? Bonuses { get; set; }
    }
}
