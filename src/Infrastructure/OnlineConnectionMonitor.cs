/*
 * Runs a background loop that probes connectivity, publishes the result as CurrentNetworkStatus
 * and raises Connected when the status turns Ok. Each pass tries the control URLs over HTTP, then
 * resolves the control host names, then asks the OS whether any network is up, and a later failure
 * overrides an earlier result. After each probe it adds the coming wait to an offline-duration
 * counter when the status is not Ok. It then lengthens or shortens the wait between probes based
 * on runs of consecutive Ok or non-Ok results. The loop ends only when the stopping token is
 * cancelled.
 */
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
    public sealed class OnlineConnectionMonitor : BackgroundService, IOnlineConnectionMonitor
    {
        /// <summary>
        /// Read without locking from any thread; the backing field is volatile and is assigned only
        /// by the monitoring loop.
        /// </summary>
        public NetworkConnectionStatus CurrentNetworkStatus => this._networkStatus;

        /// <summary>
        /// Invoked synchronously inside the monitoring loop, so handlers delay the next probe until
        /// they return.
        /// </summary>
        public event EventHandler Connected;

        /// <summary>
        /// Tuning values are copied once, so later edits to the settings object do not change a
        /// running monitor, except for the two lists, whose references are kept.
        /// </summary>
        public OnlineConnectionMonitor(
            IHttpClientFactory factory,
            IPluginLogger logger,
            IMetricProvider metricProvider,
            OnlineConnectionMonitorSettings settings)
        {
            _logger = logger;
            _controlDnsList = settings.ControlDnsList;
            _controlUrlList = settings.ControlUrlList;
            _minInterval = settings.MinInterval;
            _maxInterval = settings.MaxInterval;
            _decreaseStep = settings.DecreaseStep;
            _increaseStep = settings.IncreaseStep;
            _offlineStepThreshold = settings.OfflineStepThreshold;
            _onlineStepThreshold = settings.OnlineStepThreshold;
            // The first wait uses DefaultInterval as is; MinInterval and MaxInterval only clamp it
            // once a streak threshold is reached.
            _currentInterval = settings.DefaultInterval;

            _client = factory.CreateClient(Constants.CheckNetworkHttpClient);
            _offlineDurationIntervalTotalMetric = metricProvider.GetMetricByName<OfflineDurationTotalMetric>(BusinessMetricName.OfflineDurationTotal);
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            _logger.LogInformation("Запущен процесс мониторинга интернет соединения...");

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    // The old status is captured before probing so that a transition can be
                    // detected after the new value is published.
                    var prevStatus = this._networkStatus;
                    var status = await DetectNetworkStatusAsync(stoppingToken);

                    this._networkStatus = status;

                    if (prevStatus != status)
                    {
                        // Any change of status, including between two non-Ok values such as
                        // DnsOnly and LocalOnly, restarts both streak counters, so adaptation
                        // counts only unbroken runs of one status.
                        _offlineStreak = 0;
                        _onlineStreak = 0;

                        // Fires only on a change into Ok from any other value, including the
                        // field's initial default if that is not Ok; staying Ok does not fire it
                        // again.
                        if (prevStatus != NetworkConnectionStatus.Ok
                            && status == NetworkConnectionStatus.Ok)
                        {
                            OnInternetRestored();
                        }
                    }

                    // Runs after the new status is stored and before the interval adapts, so the
                    // counter receives the length of the wait that is about to start while not Ok.
                    AccumulateOfflineMetric(_currentInterval);
                    AdaptInterval(status);

                    // Cancellation during this delay throws OperationCanceledException, which the
                    // empty catch swallows so the while condition can end the loop.
                    await Task.Delay(_currentInterval, stoppingToken);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    // Other exceptions are logged and the next pass starts at once, skipping this
                    // pass's delay if the failure came before it.
                    _logger.LogError("Ошибка в цикле мониторинга соединения", ex);
                }
            }
        }

        /// <summary>
        /// Each time a streak reaches its threshold the interval is scaled and the streak restarts,
        /// so scaling repeats every threshold passes. For example, with OnlineStepThreshold 3,
        /// IncreaseStep 2 and MaxInterval 60 s, a 10 s interval becomes 20 s after three Ok passes,
        /// 40 s after six and 60 s, capped, after nine.
        /// </summary>
        private void AdaptInterval(NetworkConnectionStatus status)
        {
            if (status == NetworkConnectionStatus.Ok)
            {
                ++this._onlineStreak;
                _offlineStreak = 0;

                if (_onlineStreak >= this._onlineStepThreshold)
                {
                    var newInterval = TimeSpan.FromMilliseconds(Math.Min(_currentInterval.TotalMilliseconds * _increaseStep, this._maxInterval.TotalMilliseconds));

                    if (newInterval != _currentInterval)
                    {
                        _currentInterval = newInterval;
                    }

                    _onlineStreak = 0;
                }
            }
            else
            {
                ++this._offlineStreak;
                _onlineStreak = 0;

                if (_offlineStreak >= this._offlineStepThreshold)
                {
                    // Dividing by DecreaseStep shortens the wait while offline, so a restored
                    // connection is noticed sooner; for example 40 s with DecreaseStep 2 and
                    // MinInterval 5 s becomes 20 s, and the result never drops below 5 s.
                    var newInterval = TimeSpan.FromMilliseconds(Math.Max(_currentInterval.TotalMilliseconds / _decreaseStep, this._minInterval.TotalMilliseconds));

                    if (newInterval != _currentInterval)
                    {
                        _currentInterval = newInterval;
                    }

                    _offlineStreak = 0;
                }
            }
        }

        /// <summary>
        /// Truncates to whole seconds, so a 1.5 s interval adds 1 and any interval under one second
        /// adds nothing.
        /// </summary>
        private void AccumulateOfflineMetric(TimeSpan interval)
        {
            if(this._networkStatus != NetworkConnectionStatus.Ok)
            {
                _offlineDurationIntervalTotalMetric.Add((long)interval.TotalSeconds);
            }
        }

        /// <summary>
        /// Every check runs, and each later failure overwrites the result: NoNetwork wins over
        /// LocalOnly, which wins over DnsOnly, and Ok survives only when the URL, name-resolution
        /// and network checks all pass.
        /// </summary>
        private async Task<NetworkConnectionStatus> DetectNetworkStatusAsync(CancellationToken stoppingToken)
        {
            NetworkConnectionStatus networkConnectionStatus = default(NetworkConnectionStatus);

            if (await this.IsUrlAvailable(stoppingToken))
            {
                networkConnectionStatus = NetworkConnectionStatus.Ok;
            }
            else
            {
                networkConnectionStatus = NetworkConnectionStatus.DnsOnly;
            }

            if (!await this.IsInternetAvailable())
            {
                networkConnectionStatus = NetworkConnectionStatus.LocalOnly;
            }

            if (!this.IsNetworkAvailable())
            {
                networkConnectionStatus = NetworkConnectionStatus.NoNetwork;
            }

            return networkConnectionStatus;
        }

        private void OnInternetRestored()
        {
            this.Connected?.Invoke(this, EventArgs.Empty);
        }

        private bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// Resolves each control host name in order and returns true at the first success; an empty
        /// list, or every lookup failing, gives false. The lookup takes no cancellation token.
        /// </summary>
        private async Task<bool> IsInternetAvailable()
        {
            foreach(var controlDns in this._controlDnsList)
            {
                try
                {
                    _ = await Dns.GetHostEntryAsync(controlDns);
                    return true;
                }
                catch
                {
                    _logger.LogError($"Не удалось получить доступ к DNS: [{controlDns}]");

                    continue;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries each control URL in order and stops at the first 200 or 204; other status codes
        /// move on to the next URL without logging, exceptions are logged first, and an empty list
        /// gives false.
        /// </summary>
        private async Task<bool> IsUrlAvailable(CancellationToken cancellationToken)
        {
            foreach(var controlUrl in this._controlUrlList)
            {
                try
                {
                    // Reading only the headers is enough to judge the status code, and disposing
                    // the response ends it without reading the body.
                    using var res = await _client.GetAsync(controlUrl, HttpCompletionOption.ResponseHeadersRead, cancellationToken);

                    if (this.IsStatusCodeOk(res.StatusCode))
                    {
                        return true;
                    }
                }
                catch
                {
                    _logger.LogError($"Не удалось получить доступ к контрольному URL: [{controlUrl}]");

                    continue;
                }
            }

            return false;
        }

        /// <summary>
        /// Any other code counts as a failure, so a control URL must answer with exactly 200 or
        /// 204.
        /// </summary>
        private bool IsStatusCodeOk(HttpStatusCode httpStatusCode)
        {
            return httpStatusCode == HttpStatusCode.OK
                || httpStatusCode == HttpStatusCode.NoContent;
        }

        private volatile NetworkConnectionStatus _networkStatus;
        /// <summary>
        /// Changed only by AdaptInterval on the monitoring loop; starts at DefaultInterval.
        /// </summary>
        private TimeSpan _currentInterval;

        private readonly TimeSpan _minInterval;
        private readonly TimeSpan _maxInterval;
        private readonly double _decreaseStep;
        private readonly double _increaseStep;
        private readonly int _offlineStepThreshold;
        private readonly int _onlineStepThreshold;
        private readonly List<string> _controlDnsList;
        private readonly List<string> _controlUrlList;
        private readonly HttpClient _client;
        private readonly IPluginLogger _logger;
        private readonly ICounterMetric _offlineDurationIntervalTotalMetric;

        /// <summary>
        /// Consecutive passes with the same Ok or non-Ok outcome; cleared on a status change and
        /// after each interval step.
        /// </summary>
        private int _offlineStreak;
        private int _onlineStreak;
    }
}
