using System;
using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty.Converters;
using Newtonsoft.Json;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    /// Описывает одну из возможных конфигураций комбо-набора
    /// </summary>
    [JsonConverter(typeof(AvailableComboConverter))]
    public sealed class AvailableCombo
    {
        /// <summary>
        /// Идентификатор схемы, описывающей данную конфигурацию
        /// </summary>
        public Guid SpecificationId { get; set; }

        /// <summary>
        /// Позиции заказа, которые принадлежат к данной конфигурации. Словарь<тип комбо?, позиция заказа>.
        /// </summary>
        public IDictionary<Guid, Guid?> OrderItemIds { get; set; }

        /// <summary>
        /// Размер конфигурации комбо-схемы
        /// </summary>
        public string ComboSize { get; set; }

        /// <summary>
        /// Код конфигурации
        /// </summary>
        public string Code { get; set; }
    }
}
