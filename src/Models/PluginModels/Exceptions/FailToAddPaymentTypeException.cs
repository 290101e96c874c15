using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    /// <summary>
    /// Исключение, которое выбрасывается при ошибкек добавления платежа в заказ
    /// </summary>
    public sealed class FailToAddPaymentTypeException : Exception
    {
        private const string Error = "Не удалось добавить тип оплаты в заказ: {0}";

        /// <summary>
        /// The message contains the order id, formatted by string.Format with {0}.
        /// </summary>
        public FailToAddPaymentTypeException(Guid orderId) : base(string.Format(Error, orderId))
        {
        }
    }
}
