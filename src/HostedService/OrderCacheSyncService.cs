/*
 * Keeps the plugin's order cache in line with the live orders. Start runs one pass at once on the
 * calling thread, then sets a timer that first fires at the next scheduled time of day and then
 * every 24 hours. Each pass marks cached open orders as Closed when the live order is missing or
 * closed, then runs storage cleanup. Exceptions in a pass are logged and do not stop the timer.
 */
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Properties;
using System;
using System.Threading;

namespace Resto.Front.Api.FenviLix.HostedService
{
    /// <summary>
    /// Фоновый сервис для автоматической синхронизации кэша заказов в БД плагина.
    /// Выполняется сразу при запуске и затем автоматически один раз в сутки.
    /// </summary>
    public sealed class OrderCacheSyncService : IDisposable
    {
        /// <summary>
        /// Fallback hour, used when the configured time cannot be parsed.
        /// </summary>
        private const int DefaultScheduledTime = 3; // AM

        private readonly IStorage _storage;
        private readonly IPluginContextService _pluginContextService;
        private readonly IPluginLogger _logger;

        private readonly TimeSpan _scheduledTime; //Время в формате 03:00
        private System.Threading.Timer _timer;

        /// <summary>
        /// Инициализировать экземпляр <see cref="OrderCacheSyncService"/>.
        /// </summary>
        public OrderCacheSyncService(IStorage storage, IPluginContextService pluginContextService, IPluginLogger logger)
        {
            this._storage = storage;
            this._pluginContextService = pluginContextService;
            this._logger = logger;
            // A setting of "03:00" parses to 3 hours after midnight. An empty or unparseable value
            // falls back to the same 3 hours.
            this._scheduledTime = TimeSpan.TryParse(Settings.Default.CacheSyncScheduledTime, out var parsed)
                ? parsed
                : TimeSpan.FromHours(DefaultScheduledTime);
        }

        /// <summary>
        /// Запустить автоматическую синхронизацию.
        /// Сразу выполняет первую попытку, затем повторяет каждые 24 часа.
        /// </summary>
        public void Start()
        {
            this._logger.LogInformation("OrderCacheSyncService started.");

            // Первая проверка сразу при старте
            this.OnTick(null);

            // Следующий запуск — в запланированное время
            var delay = this.GetDelayUntilNextRun();

            this._logger.LogInformation($"Next scheduled run in {delay.TotalHours:F1}h " +
                                        $"(at {DateTime.Now.Add(delay):HH:mm dd.MM.yyyy}), then every 24h.");

            // The timer is created only after the first synchronous pass has finished, so that
            // pass cannot overlap a timer tick.
            this._timer = new System.Threading.Timer(
                this.OnTick,
                null,
                delay,
                TimeSpan.FromHours(24));
        }

        /// <inheritdoc/>
        public void Dispose()
        {
            // Null-conditional because Dispose may run before Start has created the timer.
            this._timer?.Dispose();
            this._logger.LogInformation("OrderCacheSyncService stopped.");
        }

        /// <summary>
        /// Matches the TimerCallback signature. The catch keeps exceptions from escaping the timer
        /// thread.
        /// </summary>
        private void OnTick(object state)
        {
            try
            {
                this.CloseMissedOrders();
                this._storage.RunCleanup();
            }
            catch (Exception ex)
            {
                this._logger.LogError($"OrderCacheSyncService failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// With a schedule of 03:00: at 10:15 today's run time has passed, so the delay is 16h45m
        /// until 03:00 tomorrow; at 01:00 the delay is 2h. When the time equals now exactly, the
        /// run moves to tomorrow.
        /// </summary>
        private TimeSpan GetDelayUntilNextRun()
        {
            var now = DateTime.Now;
            var todayRun = now.Date.Add(this._scheduledTime);

            // Если время уже прошло сегодня — следующий запуск завтра
            if (todayRun <= now)
            {
                todayRun = todayRun.AddDays(1);
            }

            return todayRun - now;
        }

        private void CloseMissedOrders()
        {
            var openOrders = this._storage.GetOpenOrders();

            var closed = 0;

            foreach (OrderCache cached in openOrders)
            {
                Guid orderId = cached.GetOrderId();
                // Each order is handled in its own try, so one failing lookup does not stop the
                // others.
                try
                {
                    IOrder order = this._pluginContextService.TryGetOrderById(orderId);

                    // A null result counts as closed, so orders that no longer exist in the live
                    // context leave the open set.
                    if (order == null || order.Status == OrderStatus.Closed)
                    {
                        this._storage.UpdateOrderStatus(orderId, OrderStatus.Closed);
                        closed++;
                        this._logger.LogInformation($"Order [{orderId}] was auto-closed.");
                    }
                }
                catch (Exception ex)
                {
                    this._logger.LogError($"Failed to sync order [{orderId}]: {ex.Message}", ex);
                }
            }

            // The count covers only orders changed in this pass, out of all open orders that were
            // cached.
            this._logger.LogInformation($"{nameof(OrderCacheSyncService)}: auto-closed {closed} order(s) out of {openOrders.Count} cached.");
        }
    }
}
