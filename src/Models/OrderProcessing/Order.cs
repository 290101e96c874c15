using System;
using System.Linq;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing
{
    /// <summary>
    /// Описывает состав и содержимое заказа
    /// </summary>
    public sealed class Order
    {
        /// <summary>
        /// Идентификатор заказа
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Позиции в счете, представлены как <see cref="OrderItem"/>
        /// </summary>
        public OrderItem[] Items { get; set; }

        /// <summary>
        /// Название внешнего подразделения
        /// </summary>
        public string PointOfSaleGroupName { get; set; }
        
        /// <summary>
        /// Идентификатор группы терминалов
        /// </summary>
        public Guid TerminalGroupId { get; set; }

        /// <summary>
        /// Номер заказа
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// Время открытия заказа
        /// </summary>
        public string OpenTimeString { get; set; }

        /// <summary>
        /// Время закрытия заказа
        /// </summary>
        public string CloseTimeString { get; set; }

        /// <summary>
        /// Идентификатор типа заказа
        /// </summary>
        public Guid? OrderTypeId { get; set; }

        /// <summary>
        /// Внешний идентификатор заказа
        /// </summary>
        public string ExternalNumber { get; set; }

        /// <summary>
        /// Сумма заказа
        /// </summary>
        public decimal Sum => Items.Sum(i => i.Sum);

        /// <summary>
        /// Сумма заказа с учетом скидки
        /// </summary>
        public decimal SumAfterDiscount => Items.Sum(i => i.SumAfterDiscount);

        /// <summary>
        /// Per item, it falls back to SumAfterDiscount when SumAfterAllDiscounts is null. Example:
        /// items (null, 90) and (40, 50) give 90 + 40 = 130. Like Sum, it throws when Items is null
        /// and gives 0 for an empty array.
        /// </summary>
        public decimal? SumAfterAllDiscounts => Items.Sum(i => i.SumAfterAllDiscounts ?? i.SumAfterDiscount);
    }
}
