using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Infrastructure.Options
{
    /// <summary>
    /// Настройки мониторинга доступа в сеть.
    /// </summary>
    public sealed class OnlineConnectionMonitorSettings
    {
        /// <summary>
        /// Список DNS-серверов для проверки доступа в Интернет.
        /// </summary>
        public List<string> ControlDnsList { get; set; }
        /// <summary>
        /// Список URL-адресов для проверки доступа в Интернет.
        /// </summary>
        public List<string> ControlUrlList { get; set; }
        /// <summary>
        /// Минимально допустимый интервал между проверками.
        /// </summary>
        public TimeSpan MinInterval { get; set; }
        /// <summary>
        /// Максимально допустимый интервал между проверками.
        /// </summary>
        public TimeSpan MaxInterval { get; set; }
        /// <summary>
        /// Коэффициент уменьшения интервала.
        /// </summary>
        public double DecreaseStep { get; set; }
        /// <summary>
        /// Коэффициент увеличения интервала.
        /// </summary>
        public double IncreaseStep { get; set; }
        /// <summary>
        /// Количество повторных подключений (OFFLINE шагов) до уменьшения интервала проверок.
        /// </summary>
        public int OfflineStepThreshold { get; set; }
        /// <summary>
        /// Количество повторных подключений (ONLINE шагов) до увеличения интервала проверок.
        /// </summary>
        public int OnlineStepThreshold { get; set; }
        /// <summary>
        /// Изначальный интервал между проверками.
        /// </summary>
        public TimeSpan DefaultInterval { get; set; }
    }
}
