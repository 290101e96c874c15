using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses.Base;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses
{
    /// <summary>
    /// Результат запроса на расчет списания бонусов с гостя
    /// </summary>
    public sealed class LoyaltyCalculationResponse : BaseLoyaltyResponse
    {
        /// <summary>
        /// Информация о бонусах, доступных к списанию с гостя
        /// </summary>
        public string ChequeFooter { get; set; }
    }
}
