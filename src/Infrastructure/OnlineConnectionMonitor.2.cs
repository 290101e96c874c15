using Microsoft.Extensions.Hosting;
using Resto.Front.Api.FenviLix.Core;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Constants;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Metrics.Models.BusinessMetrics;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Infrastructure.Options;
using Resto.Front.Api.FenviLix.Models.Enums;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.FenviLix.Infrastructure
{
    /// <summary>
    /// Фоновый сервис проверки состояния сети и интернет-соединения.
    /// </summary>
    public sealed class OnlineConnectionMonitor : BackgroundService, IOnlineConnectionMonitor
    {
        /// <summary>
        /// Текущее состояние сети.
        /// </summary>
        private volatile NetworkConnectionStatus _networkStatus;
        /// <summary>
        /// Текущий интервал проверки.
        /// </summary>
        private TimeSpan _currentInterval;
        /// <summary>
        /// Минимально допустимый интервал между проверками.
        /// </summary>
        private readonly TimeSpan _minInterval;
        /// <summary>
        /// Максимально допустимый интервал между проверками.
        /// </summary>
        private readonly TimeSpan _maxInterval;
        /// <summary>
        /// Коэффициент уменьшения интервала.
        /// </summary>
        private readonly double _decreaseStep;
        /// <summary>
        /// Коэффициент увеличения интервала.
        /// </summary>
        private readonly double _increaseStep;
        /// <summary>
        /// Количество повторных подключений (OFFLINE шагов) до уменьшения интервала проверок.
        /// </summary>
        private readonly int _offlineStepThreshold;
        /// <summary>
        /// Количество повторных подключений (ONLINE шагов) до увеличения интервала проверок.
        /// </summary>
        private readonly int _onlineStepThreshold;
        /// <summary>
        /// Список DNS-серверов для проверки доступа в Интернет.
        /// </summary>
        private readonly List<string> _controlDnsList;
        /// <summary>
        /// Список URL-адресов для проверки доступа в Интернет.
        /// </summary>
        private readonly List<string> _controlUrlList;
        /// <summary>
        /// Клиент для проверки доступности контрольных URL.
        /// </summary>
        private readonly HttpClient _client;
        /// <summary>
        /// Логгер.
        /// </summary>
        private readonly IPluginLogger _logger;
        /// <summary>
        /// Метрика суммарного времени Offline-статуса.
        /// </summary>
        private readonly ICounterMetric _offlineDurationIntervalTotalMetric;
        /// <summary>
        /// Текущая последовательность неудачных попыток.
        /// </summary>
        private int _offlineStreak;
        /// <summary>
        /// Текущая последовательность удачных попыток.
        /// </summary>
        private int _onlineStreak;
        /// <summary>
        /// Текущее состояние сети.
        /// </summary>
        public NetworkConnectionStatus CurrentNetworkStatus => _networkStatus;
        /// <summary>
        /// Событие Internet-соединения восстановлено.
        /// </summary>
        public event EventHandler Connected;
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="factory">Фабрика HttpClient.</param>
        /// <param name="logger">Логгер.</param>
        /// <param name="metricProvider">Провайдер бизнес-метрик.</param>
        /// <param name="settings">Настройки монитоинга доступности сети.</param>
        public OnlineConnectionMonitor(IHttpClientFactory factory, IPluginLogger logger, IMetricProvider metricProvider, OnlineConnectionMonitorSettings settings)
        {
            this._logger = logger;

            this._controlDnsList = settings.ControlDnsList;
            this._controlUrlList = settings.ControlUrlList;
            this._minInterval = settings.MinInterval;
            this._maxInterval = settings.MaxInterval;
            this._decreaseStep = settings.DecreaseStep;
            this._increaseStep = settings.IncreaseStep;
            this._offlineStepThreshold = settings.OfflineStepThreshold;
            this._onlineStepThreshold = settings.OnlineStepThreshold;
            // The first wait uses DefaultInterval; AdaptInterval then keeps it between MinInterval
            // and MaxInterval only once a streak threshold is reached, so a DefaultInterval
            // outside that range is used as is until then.
            this._currentInterval = settings.DefaultInterval;

            this._client = factory.CreateClient(Constants.CheckNetworkHttpClient);
            this._offlineDurationIntervalTotalMetric = metricProvider.GetMetricByName<OfflineDurationTotalMetric>(
                BusinessMetricName.OfflineDurationTotal);
        }

        /// <summary>
        /// Основной цикл проверки состояния сети.
        /// </summary>
        /// <param name="stoppingToken">Токен отмены.</param>
        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            this._logger.LogInformation("Запущен процесс мониторинга интернет соединения...");

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // The field starts at the enum's default value, so the first pass counts as a
                    // status change whenever that default differs from the detected status.
                    var prevStatus = this._networkStatus;
                    var newStatus = await this.DetectNetworkStatusAsync(stoppingToken);
                    this._networkStatus = newStatus;

                    // A status change resets both streaks, so thresholds always count consecutive
                    // passes with the same status.
                    if (prevStatus != newStatus)
                    {
                        this._offlineStreak = 0;
                        this._onlineStreak = 0;

                        // Connected is raised only on a transition into Ok, never on repeated Ok
                        // passes or on changes between the non-Ok statuses.
                        if (prevStatus != NetworkConnectionStatus.Ok && newStatus == NetworkConnectionStatus.Ok)
                        {
                            OnInternetRestored();
                        }
                    }

                    // The metric is added before the interval adapts, so it counts the delay this
                    // pass will wait only if the adapted interval is unchanged; a shrink at this
                    // step makes the added seconds larger than the actual wait.
                    this.AccumulateOfflineMetric(this._currentInterval);
                    this.AdaptInterval(newStatus);

                    // Cancellation during the delay ends up in the OperationCanceledException
                    // handler, and the loop condition then exits.
                    await Task.Delay(this._currentInterval, stoppingToken);
                }
                catch (OperationCanceledException)
                {
                    // Нормальное поведение при остановке службы.
                }
                catch (Exception ex)
                {
                    // Any other failure is logged and the loop retries right away, without waiting
                    // for the interval.
                    this._logger.LogError("Ошибка в цикле мониторинга соединения", ex);
                }
            }
        }

        /// <summary>
        /// Адаптировать интервал проверок под частоту успешных попыток.
        /// </summary>
        /// <param name="status">Текущие статус сети.</param>
        private void AdaptInterval(NetworkConnectionStatus status)
        {
            // Ok grows the interval by IncreaseStep after OnlineStepThreshold Ok passes; any other
            // status shrinks it by DecreaseStep after OfflineStepThreshold passes. For example, 10
            // s with IncreaseStep 1.5 becomes 15 s, and 10 s with DecreaseStep 2 becomes 5 s.
            if (status == NetworkConnectionStatus.Ok)
            {
                this._onlineStreak++;
                this._offlineStreak = 0;

                if (this._onlineStreak >= this._onlineStepThreshold)
                {
                    // The result is clamped to MaxInterval, so repeated growth settles at the
                    // maximum.
                    var newInterval = TimeSpan.FromMilliseconds(
                        Math.Min(
                            this._currentInterval.TotalMilliseconds * this._increaseStep, 
                            this._maxInterval.TotalMilliseconds));

                    if (newInterval != this._currentInterval)
                    {
                        this._currentInterval = newInterval;
                    }
                    this._onlineStreak = 0;
                }
            }
            else
            {
                this._offlineStreak++;
                this._onlineStreak = 0;

                if (this._offlineStreak >= this._offlineStepThreshold)
                {
                    // The interval is divided by DecreaseStep, so a step above 1 shortens it; the
                    // result is clamped so it never falls below MinInterval.
                    var newInterval = TimeSpan.FromMilliseconds(
                        Math.Max(
                            this._currentInterval.TotalMilliseconds / this._decreaseStep, 
                            this._minInterval.TotalMilliseconds));

                    if (newInterval != this._currentInterval)
                    {
                        this._currentInterval = newInterval;
                    }
                    this._offlineStreak = 0;
                }
            }
        }

        /// <summary>
        /// Обновить значение метрики суммарного времени работы в автономном режиме.
        /// </summary>
        /// <param name="interval">Текущий интервал мониторинга.</param>
        private void AccumulateOfflineMetric(TimeSpan interval)
        {
            if (this._networkStatus != NetworkConnectionStatus.Ok)
            {
                // The value is truncated to whole seconds, so an interval under 1 s adds 0.
                this._offlineDurationIntervalTotalMetric.Add((long)interval.TotalSeconds);
            }
        }

        /// <summary>
        /// Later checks override earlier results, so the status reflects the most basic failed
        /// layer: NoNetwork, then LocalOnly, then DnsOnly, then Ok. For example, HTTP success with
        /// DNS failure still yields LocalOnly.
        /// </summary>
        private async Task<NetworkConnectionStatus> DetectNetworkStatusAsync(CancellationToken stoppingToken)
        {
            NetworkConnectionStatus result;

            // Проверим, работает ли HTTP-доступ хоть к одному контрольному URL
            if (await this.IsUrlAvailable(stoppingToken))
            {
                result = NetworkConnectionStatus.Ok;
            }
            else
            {
                result = NetworkConnectionStatus.DnsOnly;
            }

            // Проверим доступность DNS.
            if (!await this.IsInternetAvailable())
            {
                result = NetworkConnectionStatus.LocalOnly;
            }

            // Последней проверкой проверим подключение к сети.
            if (!this.IsNetworkAvailable())
            {
                result = NetworkConnectionStatus.NoNetwork;
            }

            return result;
        }

        /// <summary>
        /// Событие восстановления интернета.
        /// </summary>
        private void OnInternetRestored()
        {
            this.Connected?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Проверить доступность сети.
        /// </summary>
        /// <returns>true - В случае доступа сети.</returns>
        private bool IsNetworkAvailable()
            => NetworkInterface.GetIsNetworkAvailable();

        /// <summary>
        /// Проверить доступность интернета через DNS.
        /// </summary>
        /// <returns>true - В случае доступа к интернету.</returns>
        private async Task<bool> IsInternetAvailable()
        {
            // An empty list returns false, which makes the status LocalOnly at best. The first
            // host that resolves stops the loop.
            foreach (var controlDns in this._controlDnsList)
            {
                try
                {
                    // This resolves the listed names through the system resolver; the token is not
                    // passed, so stopping does not cut it short.
                    await Dns.GetHostEntryAsync(controlDns);

                    return true;
                }
                catch
                {
                    this._logger.LogError($"Не удалось получить доступ к DNS: [{controlDns}]");
                }
            }

            return false;
        }

        /// <summary>
        /// Проверить доступность внешнего URL по HTTP.
        /// </summary>
        /// <param name="cancellationToken">Токен для отмены операции.</param>
        /// <returns>true - В случае доступа к контрольному URL.</returns>
        private async Task<bool> IsUrlAvailable(CancellationToken cancellationToken)
        {
            // An empty list returns false. Any status other than 200 or 204 moves on to the next
            // URL, and that case is not logged.
            foreach (var controlUrl in this._controlUrlList)
            {
                try
                {
                    // Only headers are read, so the body is not downloaded; cancellation of the
                    // token is swallowed here as a failed URL.
                    using var response = await this._client.GetAsync(
                        controlUrl,
                        HttpCompletionOption.ResponseHeadersRead,
                        cancellationToken);

                    if (this.IsStatusCodeOk(response.StatusCode))
                    {
                        return true;
                    }
                }
                catch
                {
                    this._logger.LogError($"Не удалось получить доступ к контрольному URL: [{controlUrl}]");
                }
            }

            return false;
        }

        /// <summary>
        /// Проверка статуса кода.
        /// </summary>
        private bool IsStatusCodeOk(HttpStatusCode httpStatusCode)
            => httpStatusCode == HttpStatusCode.OK ||
                httpStatusCode == HttpStatusCode.NoContent;
    }
}
