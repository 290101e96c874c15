namespace Resto.Front.Api.FenviLix.Models.PluginModels.Settings
{
    /// <summary>
    /// Настройки касающиеся добавления гостя в счет
    /// </summary>
    public sealed class OrderGuestAdditionSettings
    {
        /// <summary>
        /// Нужно ли подтверждать гостя
        /// </summary>
        public bool RequireGuestConfirmation { get; set; }

        /// <summary>
        /// Добавление гостя по номеру телефона с проверкой через смс
        /// </summary>
        public bool ByPhoneNumberWithSmsVerification { get; set; }

        /// <summary>
        /// Добавление гостя по номеру телефона без проверки
        /// </summary>
        public bool ByPhoneNumberWithoutVerification { get; set; }

        /// <summary>
        /// Добавление гостя по уникальному коду
        /// </summary>
        public bool ByDynamicCodes { get; set; }

        /// <summary>
        /// Добавление гостя по статическому коду
        /// </summary>
        public bool ByStaticCodes { get; set; }
    }
}
