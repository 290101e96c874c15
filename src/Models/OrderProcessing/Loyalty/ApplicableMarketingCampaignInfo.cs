using System;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    /// Информация о применимой к заказу маркетинговой кампании
    /// </summary>
    public sealed class ApplicableMarketingCampaignInfo
    {
        /// <summary>
        /// Id маркетинговой кампании
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Id кошелька, на который начислены бонусы
        /// </summary>
        public Guid WalletId { get; set; }

        /// <summary>
        /// Наименование программы лояльности
        /// </summary>
        public string ProgramName { get; set; }

        /// <summary>
        /// Тип программы лояльности
        /// </summary>
        public ProgramType ProgramType { get; set; }

        /// <summary>
        /// Информация о лимите бонусов, которыми можно расплатиться за заказ
        /// </summary>
        public PaymentLimit PaymentLimit { get; set; }

        /// <summary>
        /// Информация о начислении бонусов за заказ
        /// </summary>
        public Refill Refill { get; set; }

        /// <summary>
        /// Порядок маркетинговой кампании
        /// </summary>
        public int Order { get; set; }

        /// <summary>
        /// Необходимость верификации гостя
        /// </summary>
        public bool NeedVerifyGuest { get; set; }

        /// <summary>
        /// Курс обмена (для платёжных средств)
        /// </summary>
        public int? ExchangeRate { get; set; }
    }
}
