using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    /// Применение вознаграждений к заказу или отдельным продуктам
    /// </summary>
    public sealed class AppliedRewardDto
    {
        /// <summary>
        /// Внутренний идентификатор скидки, применённой согласно вознаграждения Braratro.Office
        /// </summary>
        public Guid BraratroRmsDiscountId { get; set; }

        /// <summary>
        /// Внутренний идентификатор позиции в заказе
        /// </summary>
        public Guid OrderItemPositionId { get; set; }

        /// <summary>
        /// Дочерние продукты для применения скидки
        /// </summary>
        public Guid[] ChildItems { get; set; }
    }
}
