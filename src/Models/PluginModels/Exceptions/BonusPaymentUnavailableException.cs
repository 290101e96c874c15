using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    /// <summary>
    /// Исключение, которое выбрасывается при попытке обработки заказа с типом оплаты бонусами без возможности оплаты
    /// </summary>
    public sealed class BonusPaymentUnavailableException : Exception
    {
        /// <summary>
        /// Message for when the order allows spending 0 bonuses.
        /// </summary>
        private const string Error = "Оплата бонусами недоступна: к списанию в этом заказе доступно 0 бонусов";

        public BonusPaymentUnavailableException() : base(Error)
        {
        }
    }
}
