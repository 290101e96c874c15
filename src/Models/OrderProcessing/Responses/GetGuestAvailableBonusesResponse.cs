using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses.Base;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses
{
    /// <summary>
    /// Результат запроса на получения доступных к списанию с гостя бонусов
    /// </summary>
    public sealed class GetGuestAvailableBonusesResponse : BaseLoyaltyResponse
    {
        /// <summary>
        /// Текущий баланс гостя
        /// </summary>
        public decimal CurrentBalance { get; set; }
    }
}
