using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses.Base
{
    /// <summary>
    /// Базовый ответ на запрос процессинга лояльности
    /// </summary>
    public class BaseLoyaltyResponse
    {
        /// <summary>
        /// Сводная информация по проведению заказа, рассчитанная со стороны лояльности
        /// </summary>
        public LoyaltyResult LoyaltyResult { get; set; }
        
        /// <summary>
        /// Marketing campaigns applicable to the order, each with its payment limit, refill and
        /// order.
        /// </summary>
        public IReadOnlyCollection<ApplicableMarketingCampaignInfo> ApplicableMarketingCampaignInfos { get; set; }
    }
}
