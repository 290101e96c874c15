using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    /// <summary>
    /// Исключение, которое выбрасывается при попытке обработки заказа с ошибкой
    /// </summary>
    public sealed class OrderHasProblemException : Exception
    {
        private const string Error = "Невозможно обработать заказ, поскольку в нем возникла ошибка.";

        /// <summary>
        /// Raised when the order is flagged with a problem, as with OrderInfo.HasProblem.
        /// </summary>
        public OrderHasProblemException() : base(Error)
        {
        }
    }
}
