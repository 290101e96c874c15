using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    public sealed class PridaRoLicenseNotFoundException : Exception
    {
        /// <summary>
        /// Message raised when the PridaRo loyalty license is missing.
        /// </summary>
        private const string Error = "Не найдена лицензия лояльности PridaRo.";

        public PridaRoLicenseNotFoundException() : base(Error){ }
    }
}
