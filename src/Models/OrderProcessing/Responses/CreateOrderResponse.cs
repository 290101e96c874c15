using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses.Base;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses
{
    /// <summary>
    /// Результат запроса на создание заказа в PridaRo
    /// </summary>
    public sealed class CreateOrderResponse
    {
        /// <summary>
        /// Информация о применении вознаграждений к заказу или отдельным продуктам
        /// </summary>
        public IReadOnlyCollection<AppliedRewardDto> AppliedRewards { get; set; }

        /// <summary>
        /// Null when the service returns no bonus amount.
        /// </summary>
        public decimal? Bonuses { get; set; }
        
        /// <summary>
        /// Loyalty calculation carried alongside the created order; it may be null.
        /// </summary>
        public LoyaltyCalculationResponse LoyaltyCalculationResult  { get; set; }
    }
}
