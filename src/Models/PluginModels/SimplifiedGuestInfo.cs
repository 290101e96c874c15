using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Упрощенная информация о госте, используется для создания GuestInfo
    /// </summary>
    public sealed class SimplifiedGuestInfo
    {
        /// <summary>
        /// Id Гостя
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Имя Гостя
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Номер телефона гостя (без +) или Идентификатор из соц. сети, в зависимости от типа пользователя.
        /// </summary>
        public string PhoneNumber { get; set; }
    }
}
