using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    /// Free products from one campaign action, shown to the user under a single description.
    /// </summary>
    public sealed class FreeProductsGroup
    {
        /// <summary>
        ///     Идентификатор действия, инициировавшего выдачу товара.
        /// </summary>
        public Guid SourceActionId { get; set; }

        /// <summary>
        ///     Текст, описывающий список "свободных" товаров, для отображения пользователю.
        /// </summary>
        public string DescriptionForUser { get; set; } = null!;

        /// <summary>
        ///     Список "свободных" товаров.
        /// </summary>
        public IReadOnlyCollection<FreeProduct> Products { get; set; } = null!;
    }
}
