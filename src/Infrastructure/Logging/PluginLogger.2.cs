using System;

namespace Resto.Front.Api.FenviLix.Infrastructure.Logging
{
    /// <summary>
    /// Обертка для логгирования в плагине.
    /// </summary>
    public sealed class PluginLogger : IPluginLogger
    {
        /// <summary>
        /// Записывает в журнал ошибку.
        /// </summary>
        /// <param name="message">Сообщение для записи в журнал.</param>
        /// <param name="exception">Исключение.</param>
        public void LogError(string message, Exception exception = null)
        {
            // Passing a null exception uses the overload without an exception, so no empty
            // exception reaches the log.
            if(exception is not null)
            {
                PluginContext.Log.Error(message, exception);
            }
            else
            {
                PluginContext.Log.Error(message);
            }
        }

        /// <summary>
        /// Записывает в журнал предупреждение.
        /// </summary>
        /// <param name="message">Сообщение для записи в журнал.</param>
        public void LogWarning(string message)
            => PluginContext.Log.Warn(message);

        /// <summary>
        /// Записывает в журнал информацию.
        /// </summary>
        /// <param name="message">Сообщение для записи в журнал.</param>
        public void LogInformation(string message)
            => PluginContext.Log.Info(message);
    }
}
