using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    /// <summary>
    /// Исключение, которое выбрасывается при вводе некорректного номера телефона
    /// </summary>
    public sealed class InvalidPhoneNumberException : Exception
    {
        private const string Error = "Invalid phone number {0}";

        /// <summary>
        /// A null phone number is formatted as an empty string.
        /// </summary>
        public InvalidPhoneNumberException(string phoneNumber) : base(string.Format(Error, phoneNumber))
        {
        }
    }
}
