/*
 * Adapts IPluginLogger to the static PluginContext.Log: each method forwards its message to the
 * matching Error, Warn or Info call, and errors include the exception only when one is passed.
 */
using System;

namespace Resto.Front.Api.FenviLix.Infrastructure.Logging
{
    public sealed class PluginLogger : IPluginLogger
    {
        public void LogError(string message, Exception? exception = null)
        {
            if (exception != null)
            {
                PluginContext.Log.Error(message, exception);
                return;
            }

            PluginContext.Log.Error(message);
        }

        public void LogWarning(string message)
        {
            PluginContext.Log.Warn(message);
        }

        public void LogInformation(string message)
        {
            PluginContext.Log.Info(message);
        }
    }
}
