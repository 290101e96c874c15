/*
 * Thrown with a fixed Russian message saying no terminal token was obtained; it takes no
 * arguments.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    public sealed class TerminalLoginFailedException : Exception
    {
        private const string Error = "Не удалось получить токен терминала";

        public TerminalLoginFailedException() : base(Error)
        {
        }
    }
}
