/*
 * Thrown with a fixed Russian message saying the terminal is registered with another secret; it
 * takes no arguments.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions
{
    public sealed class TerminalAlreadyRegisteredException : Exception
    {
        private const string Error = "Терминал уже зарегистрирован с другим секретом";

        public TerminalAlreadyRegisteredException() : base(Error)
        {
        }
    }
}
