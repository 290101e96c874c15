using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    /// <summary>
    /// Исключение, которое выбрасывается при попытке обработки заказа с отрицательной суммой бонусов
    /// </summary>
    public sealed class NegativeBonusSumException : Exception
    {
        private const string Error = "Сумма бонусов не может быть меньше нуля.";

        /// <summary>
        /// Raised for a bonus sum below zero; zero itself is not covered by this message.
        /// </summary>
        public NegativeBonusSumException() : base(Error)
        {
        }
    }
}
