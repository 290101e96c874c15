/*
 * Declares three log levels. Only errors can carry an exception, which defaults to null.
 */
using System;

namespace Resto.Front.Api.FenviLix.Infrastructure.Logging
{
    public interface IPluginLogger
    {
        void LogError(string message, Exception exception = null);

        void LogWarning(string message);

        void LogInformation(string message);
    }
}
