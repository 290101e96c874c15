using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    ///     Операция программы лояльности.
    /// </summary>
    public sealed class LoyaltyOperation
    {
        /// <summary>
        ///     Код внешней скидки.
        /// </summary>
        public string Code { get; set; } = null!;

        /// <summary>
        ///     Идентификатор позиции заказа, к которой применяется операция.
        ///     Если является <value>Guid.Empty</value>, то операция применяется ко всему заказу в целом (например: скидка на сумму в корзине).
        /// </summary>
        public Guid OrderItemId { get; set; }

        /// <summary>
        ///     Сумма скидки.
        /// </summary>
        public decimal DiscountSum { get; set; }

        /// <summary>
        ///     Количество бонусного товара.
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        ///     Комментарий для CMS.
        /// </summary>
        public string Comment { get; set; } = null!;
    }
}
