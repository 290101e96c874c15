using System;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing
{
    /// <summary>
    /// Представляет некоторую произвольную позицию заказа
    /// </summary>
    public sealed class OrderItem
    {
        /// <summary>
        /// Идентификатор позиции в заказе
        /// </summary>
        public Guid? Id { get; set; }

        /// <summary>
        /// Идентификатор родительской позиции для текущей
        /// </summary>
        public Guid? ParentId { get; set; }

        /// <summary>
        /// Информация о принадлежности позиции к комбо. Если позиция не является продуктом комбо,
        /// данное поле будет пустым.
        /// </summary>
        public ComboItemInformation ComboInformation { get; set; }

        /// <summary>
        /// Код позиции заказа (артикул)
        /// </summary>
        public string ProductCode { get; set; }

        /// <summary>
        /// Наименование позиции заказа
        /// </summary>
        public string ProductName { get; set; }

        /// <summary>
        /// Количество продукта в этой позиции
        /// </summary>
        public decimal Amount { get; set; }

        /// <summary>
        /// Общая стоимость позиции заказа
        /// </summary>
        public decimal Sum { get; set; }

        /// <summary>
        /// Общая стоимость позиции заказа с учетом скидок
        /// </summary>
        public decimal SumAfterDiscount { get; set; }

        /// <summary>
        /// Null means no extra discounts are known. Order.SumAfterAllDiscounts then uses
        /// SumAfterDiscount for this item.
        /// </summary>
        public decimal? SumAfterAllDiscounts { get; set; }

        /// <summary>
        /// Комментарий к позиции заказа
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// Время печати в кухне позиции заказа
        /// </summary>
        public DateTimeOffset? PrintTime { get; set; }

        /// <summary>
        /// Наименование категории продукта
        /// </summary>
        public string ProductCategory { get; set; }

        /// <summary>
        /// Наименование размера продукта
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Defaults to an empty array, so an item created without tags has no null Tags.
        /// </summary>
        public string[] Tags { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Kind of the order item.
        /// </summary>
        public OrderItemType ItemType { get; set; }
    }
}
