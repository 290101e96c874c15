/*
 * Thrown with a fixed Russian message saying the terminal is unauthorized because of wrong
 * credentials.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    public sealed class TerminalUnauthorizedException : Exception
    {
        private const string Error = "Терминал не авторизован: неверные учётные данные";

        public TerminalUnauthorizedException() : base(Error)
        {
        }
    }
}
