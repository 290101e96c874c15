using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing
{
    /// <summary>
    /// Описывает принадлежность к некоторому комбо, а также его конфигурацию
    /// </summary>
    public sealed class ComboItemInformation
    {
        /// <summary>
        /// Идентификатор комбо-набора
        /// </summary>
        public Guid ComboId { get; set; }

        /// <summary>
        /// Идентфикатор комбо-схемы
        /// </summary>
        public Guid ComboSourceId { get; set; }

        /// <summary>
        /// Идентификатор комбо-группы в КС, описывающей продукт
        /// </summary>
        public Guid GroupId { get; set; }
    }
}
