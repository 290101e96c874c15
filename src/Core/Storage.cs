using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Properties;

namespace Resto.Front.Api.FenviLix.Core
{
    /// <summary>
    /// Хранилище данных DH активного заказа. 
    /// </summary>
    public sealed class Storage : IStorage
    {
        /// <summary>
        /// Путь к кэшу.
        /// </summary>
        private static string s_StoragePath = Path.Combine(PluginContext.Integration.GetDataStorageDirectoryPath(), Settings.Default.CacheFileName);

        /// <summary>
        /// Кэш заказов.
        /// </summary>
        private readonly List<OrderCache> _data;

        /// <summary>
        /// Блокировка при записи.
        /// </summary>
        private object _lock = new object();

        /// <summary>
        /// Плагинный логгер.
        /// </summary>
        private readonly IPluginLogger _logger;

        /// <summary>
        /// Конструктор. 
        /// </summary>
        /// <param name="logger">Плагинный логгер.</param>
        public Storage(IPluginLogger logger)
        {
            _logger = logger;
            if (File.Exists(s_StoragePath))
            {
                var storageContent = File.ReadAllText(s_StoragePath);
                // An empty or "null" file yields a null list here, so the check below still leaves
                // an empty cache.
                _data = JsonConvert.DeserializeObject<List<OrderCache>>(storageContent);
            }

            // A missing file or one that deserialises to null both start with an empty list, so
            // _data is never null after construction.
            if (_data == null)
                _data = new List<OrderCache>();
        }

        /// <summary>
        /// Очистка данных. 
        /// </summary>
        public void ClearData()
        {
            // Only the in-memory list is cleared; the file keeps its content until the next Save.
            lock (_lock)
                _data.Clear();
        }

        /// <summary>
        /// Поиск данных по идентификатору доставки.
        /// </summary>
        /// <param name="deliveryId">Идентификаторм доставки.</param>
        public OrderCache GetByDeliveryId(Guid deliveryId)
        {
            return _data.FirstOrDefault(data => data.GetDeliveryId() == deliveryId);
        }

        /// <summary>
        /// Поиск данных по идентификатору заказа.
        /// </summary>
        /// <param name="orderId">Идентификаторм заказа.</param>
        public OrderCache GetById(Guid orderId)
        {
            return _data.FirstOrDefault(data => data.GetOrderId() == orderId);
        }

        /// <summary>
        /// Добавление данных доставки.
        /// </summary>
        /// <param name="pluginData">Данные плагина.</param>
        public void AddDeliveryOrder(OrderCache pluginData)
        {
            lock (_lock)
                _data.Add(pluginData);
            Save();
        }

        /// <summary>
        /// Плагинный метод обновления статуса доставки Delivery Club заказа.
        /// </summary>
        /// <param name="updatedOrder">Обновленный заказ.</param>
        /// <param name="deliveryStatus">Новый статус доставки DH.</param>
        /// <param name="actualDeliverTime">Время фактического окончания доставки.</param>
        public void UpdateDeliveryStatus(OrderCache updatedOrder, DhDeliveryStatus deliveryStatus, DateTimeOffset? actualDeliverTime)
        {
            // The entry is changed in place, so it is expected to be the instance held in the
            // cache; otherwise Save writes nothing new.
            updatedOrder.OrderInfo.DeliveryStatus = deliveryStatus;
            updatedOrder.OrderInfo.ActualDeliverTime = actualDeliverTime;

            Save();
        }

        /// <summary>
        /// Установка WalletId для заказа.
        /// </summary>
        /// <param name="orderId">Id заказа.</param>
        /// <param name="walletId">ID кошелька в ДХ.</param>
        public void SetWalletId(Guid orderId, Guid? walletId)
        {
            var orderCache = _data.FirstOrDefault(data => data.GetOrderId() == orderId);
            // An unknown order or a null wallet leaves the cache untouched and skips the write.
            if (orderCache == null || walletId == null)
                return;
            orderCache.GuestInfo.WalletId = walletId.Value;
            Save();
        }

        /// <summary>
        /// Установка TransactionId для заказа.
        /// </summary>
        /// <param name="pluginData">Данные с изменениями.</param>
        /// <param name="transactionId">ID транзакции в ДХ.</param>
        public void SetTransactionId(OrderCache pluginData, Guid transactionId)
        {
            pluginData.OrderInfo.TransactionId = transactionId;
            Save();
        }

        /// <summary>
        /// Сохранение данных.
        /// </summary>
        public void Save()
        {
            // Данные при продаже пишутся блоком, 
            // поэтому сохранение данных нужно расположить последовательно.
            lock (_lock)
            {
                // A write failure is logged and swallowed, so memory and file can differ until the
                // next successful Save.
                try
                {
                    // The whole list is serialised on every call, so write cost grows with the
                    // number of cached orders.
                    File.WriteAllText(s_StoragePath, JsonConvert.SerializeObject(_data));
                }
                catch (Exception exception)
                {
                    _logger.LogError(exception.Message, exception);
                }
            }
        }

        /// <summary>
        /// Добавление данных заказа. 
        /// </summary>
        /// <param name="pluginData">Данные для добавления.</param>
        public void UpsertOrder(OrderCache pluginData)
        {
            // A known order is replaced through UpdateData, which saves by itself; the early
            // return avoids a second write.
            var orderData = _data.FirstOrDefault(pd => pd.GetOrderId() == pluginData.GetOrderId());
            if (orderData != null)
            {
                UpdateData(pluginData);
                return;
            }

            // Orders are matched by GetOrderId, so an order added here is never duplicated by a
            // later upsert.
            lock (_lock)
                _data.Add(pluginData);

            Save();
        }


        /// <summary>
        /// Добавление данных с информацией о госте. 
        /// </summary>
        /// <param name="pluginData">Данные с изменениями.</param>
        public void BindGuest(OrderCache pluginData)
        {
            pluginData.GuestInfo.IsAdded = true;
            Save();
        }

        /// <summary>
        /// Обновление статуса заказа и хэша счета.
        /// </summary>
        /// <param name="order">Заказ с обновлениями.</param>
        public void UpdateOrderStatus(IOrder order)
        {
            var cachedOrder = _data.FirstOrDefault(pd => pd.GetOrderId() == order.Id);
            if (cachedOrder == null)
                return;

            cachedOrder.OrderInfo.Status = order.Status;
            cachedOrder.OrderInfo.OrderHash = OrderHashHelper.GetOrderHash(order);
            Save();
        }

        /// <summary>
        /// Обновление статуса заказа.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа с обновлениями.</param>
        /// <param name="status">Статус для обновления.</param>
        public void UpdateOrderStatus(Guid orderId, OrderStatus status)
        {
            var cachedOrder = _data.FirstOrDefault(pd => pd.GetOrderId() == orderId);
            if (cachedOrder == null)
                return;

            cachedOrder.OrderInfo.Status = status;
            Save();
        }

        /// <summary>
        /// Обновление данных. 
        /// </summary>
        /// <param name="pluginDataForUpdate">Данные с изменениями.</param>
        public void UpdateData(OrderCache pluginDataForUpdate)
        {
            UpdateData(pluginDataForUpdate, null);
        }

        /// <summary>
        /// Обновление данных с обновлением статуса заказа. 
        /// </summary>
        /// <param name="pluginDataForUpdate">Данные с изменениями.</param>
        /// <param name="order">Заказ для проверки, вычисления и обновления хэша. Можно не заполнять.</param>
        public void UpdateData(OrderCache pluginDataForUpdate, IOrder order)
        {
            // Data for an order not yet cached is dropped silently; UpsertOrder is the path that
            // adds new orders.
            var foundOrderCache = _data.FirstOrDefault(pd => pd.GetOrderId() == pluginDataForUpdate.GetOrderId());
            if (foundOrderCache == null)
                return;

            // The hash is recomputed only when the order is given; otherwise the hash carried by
            // the passed data is kept.
            if (order != null)
                pluginDataForUpdate.OrderInfo.OrderHash = OrderHashHelper.GetOrderHash(order);

            // The entry is replaced by reference, so later edits to the passed object change the
            // cache without a lookup.
            lock (_lock)
            {
                var indexOrderData = _data.IndexOf(foundOrderCache);
                _data[indexOrderData] = pluginDataForUpdate;
            }

            Save();
        }

        /// <summary>
        /// Удаление информации о госте из заказа.
        /// </summary>
        /// <param name="pluginData">Заказ который необходимо удалению ифнормацию о госте.</param>
        public void RemoveGuestFromOrder(OrderCache pluginData)
        {
            if (pluginData == null || pluginData.GuestInfo == null)
                return;

            // Rewards are cleared together with the guest so no rewards stay on an order without a
            // guest.
            pluginData.GuestInfo = null;
            pluginData.AppliedRewards = null;
            UpdateData(pluginData);
        }

        /// <summary>
        /// Удаление заказа из кэша.
        /// </summary>
        /// <param name="pluginData">Удаляемый заказ.</param>
        public void RemoveOrder(OrderCache pluginData)
        {
            lock (_lock)
                _data.Remove(pluginData);
            Save();
        }

        /// <summary>
        /// Получение открытых заказов.
        /// </summary>
        public IReadOnlyList<OrderCache> GetOpenOrders()
        {
            // Entries with no OrderInfo give a null status and are never treated as open.
            return _data
                .Where(oc => oc.OrderInfo?.Status == OrderStatus.New
                             || oc.OrderInfo?.Status == OrderStatus.Bill)
                .ToList();
        }

        /// <summary>
        /// Выполняет очистку устаревших записей из кэша.
        /// </summary>
        public void RunCleanup()
        {
            CleanupCache();
        }

        /// <summary>
        /// Удаляет записи в кэше, закрытые более 7 дней назад (или без даты закрытия)
        /// и находящиеся в терминальном статусе (закрыт или удалён).
        /// </summary>
        private void CleanupCache()
        {
            // The threshold uses local time with offset; ClosedAt values are compared as instants,
            // so a different offset does not shift the cutoff.
            var threshold = DateTimeOffset.Now.AddDays(-7);
            // The predicate removes terminal orders (Closed or Deleted) only: those closed before
            // the threshold and those with no ClosedAt at all. A null ClosedAt fails the "<"
            // comparison, so it needs its own branch. Example: run at day 10, an order closed at
            // day 2 is removed, one closed at day 4 is kept.
            int removedCount;
            lock (_lock)
                removedCount = _data.RemoveAll(entry =>
                entry.ClosedAt < threshold
                && (entry.OrderInfo?.Status == OrderStatus.Closed || entry.OrderInfo?.Status == OrderStatus.Deleted) 
                || entry.ClosedAt == null 
                && (entry.OrderInfo?.Status == OrderStatus.Closed || entry.OrderInfo?.Status == OrderStatus.Deleted));

            // The file is rewritten only when something was removed, so an idle cleanup does no
            // disk write.
            if (removedCount > 0)
            {
                _logger.LogInformation($"Cache cleanup: removed {removedCount} stale entries older than 7 days.");
                Save();
            }
        }
    }
}
