/*
 * Keeps a local order cache (IStorage) in step with a remote loyalty service for delivery and
 * table orders, and pushes the loyalty results it returns (bonus payments, rewards, discounts)
 * back into front orders. Entry points look up the cache record by order or delivery id and
 * compare the delivery status or order hash to skip repeated events. They then update storage and
 * send the matching request through _httpClient. Where membership is checked by the guest's
 * normalized main phone, non-members are only cached, while members are also bound and created
 * remotely. Payment stores a transaction id that cancel and refund read later, and failed delivery
 * creation or guest addition rolls back cache and applied loyalty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using Resto.Front.Api;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Mapper;
using Resto.Front.Api.FenviLix.Models.GuestManager;
using Resto.Front.Api.FenviLix.Models.GuestManager.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Enums;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.Delivery;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Responses;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Utils;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using DiscountInfo = Resto.Front.Api.FenviLix.Models.PluginModels.DiscountInfo;
using RewardInfo = Resto.Front.Api.FenviLix.Models.GuestManager.RewardInfo;

namespace Resto.Front.Api.FenviLix.Core.Services
{
    /// <summary>
    /// Stateless apart from injected services: every method reads and writes order state through
    /// _storage, so the cache record is the shared state between calls for the same order.
    /// </summary>
    public sealed class OrderService : IOrderService
    {
        /// <summary>
        /// Bound for the payment type add and remove loops; because the loops start at 1 and run
        /// while i &lt; RetryCount, a value of 10 gives at most nine attempts.
        /// </summary>
        private const int RetryCount = 10;
        
        private readonly IPridaRoHttpClient _httpClient;
        private readonly IStorage _storage;
        /// <summary>
        /// Read once from CrmId.Value and sent as CrmId in create, update and close requests.
        /// </summary>
        private readonly string _crmId;
        private readonly IRewardService _rewardService;
        private readonly IDiscountService _discountService;
        private readonly IPluginContextService _pluginContextService;
        private readonly IPaymentService _paymentService;
        private readonly IPluginLogger _logger;

        public OrderService(IPridaRoHttpClient httpClient, IStorage storage, CrmId crmId, IPluginLogger logger, IRewardService rewardService,
           IPluginContextService pluginContextService, IPaymentService paymentService, IDiscountService discountService)
        {
            _httpClient = httpClient;
            _storage = storage;
            _crmId = crmId.Value;
            _logger = logger;
            _rewardService = rewardService;
            _pluginContextService = pluginContextService;
            _paymentService = paymentService;
            _discountService = discountService;
        }

        /// <summary>
        /// Entry for a delivery order event. A cached delivery is only forwarded as a status
        /// update, and a new delivery is cached and, for loyalty members, created remotely with
        /// loyalty applied.
        /// </summary>
        public async Task CreateDeliveryOrderAsync(IDeliveryOrder deliveryOrder)
        {
            var cachedRecord = _storage.GetByDeliveryId(deliveryOrder.DeliveryId);
            if (cachedRecord is not null)
            {
                // Deliveries cached for non-members are never sent to the remote service again.
                if (!IsCachedRecordHasDHGuest(cachedRecord))
                {
                    return;
                }
                
                var deliveryStatus = deliveryOrder.GetExtendedDeliveryStatus();
                // The double negation reads as "status changed"; an unchanged status makes the
                // repeated event a no-op.
                if (!DeliveryStatusHasNotChanged(deliveryStatus, cachedRecord.OrderInfo.DeliveryStatus))
                {   
                    await UpdateDeliveryOrderStatusAsync(deliveryOrder);
                }
                
                return;
            }

            // Without a client or a main phone the number is empty, and the membership check
            // below treats the delivery as one of a non-member.
            var clientPhoneNumber = deliveryOrder.Client?.Phones.FirstOrDefault(phone => phone.IsMain)?.Value;
            var guestPhoneNumber = GetNormalizedPhoneNumber(clientPhoneNumber);
            
            // Membership errors are logged inside and reported as false, so a failing check leaves
            // the delivery cached as a non-member order.
            var isGuestLoyaltyMember = await IsGuestLoyaltyMemberAsync(guestPhoneNumber, deliveryOrder.DeliveryId);
            if (!isGuestLoyaltyMember)
            {
                _logger.LogInformation($"Delivery order with delivery id [{deliveryOrder.DeliveryId}] was created.");
                var dataToSave = deliveryOrder.MapToOrderCache(isDhMember: false, isExternalOrder: false);
                _storage.AddDeliveryOrder(dataToSave);
                return;
            }
            
            // A non-empty origin name marks the order as external, and that flag is stored in the
            // cache record.
            var hasWalletPayment = !string.IsNullOrEmpty(deliveryOrder.OriginName);
            var request = new CreateDeliveryOrderRequest
            {
                Delivery = deliveryOrder.MapToDelivery(),
                Order = deliveryOrder.MapToOrder(),
                CrmId = _crmId,
                GuestPhoneNumber = guestPhoneNumber
            };

            // The cache record is written and the guest bound before the remote create call; a
            // failed call removes the record again in the catch below.
            _logger.LogInformation($"PridaRo delivery order [{deliveryOrder.DeliveryId}] was created.");
            var dataToAdd = deliveryOrder.MapToOrderCache(isDhMember: true, isExternalOrder: hasWalletPayment);
            _storage.AddDeliveryOrder(dataToAdd);
            _storage.BindGuest(dataToAdd);
            
            CreateDeliveryOrderResponse createDeliveryOrderResponse = null;
            try
            {
                createDeliveryOrderResponse = await _httpClient.CreateDeliveryOrderAsync(request);
                // Bonuses from the response become a payment in the order and applied rewards are
                // placed on it; either step can throw and lead to the rollback below.
                ApplyLoyaltyToExternalOrder(deliveryOrder, dataToAdd,
                    createDeliveryOrderResponse.Bonuses, createDeliveryOrderResponse.AppliedRewards);
                
                // The cache is refreshed from the order after loyalty was applied so the stored
                // state includes those edits.
                _storage.UpdateData(dataToAdd, deliveryOrder);
            }
            catch (Exception exception)
            {
                _logger.LogError($"Failed to create delivery order with delivery " +
                    $"id [{deliveryOrder.DeliveryId}] in PridaRo." +
                    $"Rolling back changes.", exception);
                
                // Loyalty already applied to the order in the front is undone, and the cache record
                // added above is dropped, so the next event for this delivery creates it again.
                RemoveAppliedLoyalty(deliveryOrder, dataToAdd, createDeliveryOrderResponse);
                // When the HTTP call itself threw, the response is still null and
                // RemoveAppliedLoyalty does nothing, so only this removal runs.
                _storage.RemoveOrder(dataToAdd);
            }
        }

        /// <summary>
        /// Sends a status change only for a cached delivery with a DH member guest whose extended
        /// status differs from the cached one; otherwise a completed task is returned.
        /// </summary>
        public Task UpdateDeliveryOrderStatusAsync(IDeliveryOrder deliveryOrder)
        {
            var cachedRecord = _storage.GetByDeliveryId(deliveryOrder.DeliveryId);
            var deliveryStatus = deliveryOrder.GetExtendedDeliveryStatus();

            if (cachedRecord is null
                || DeliveryStatusHasNotChanged(cachedRecord.OrderInfo.DeliveryStatus, deliveryStatus)
                || !IsCachedRecordHasDHGuest(cachedRecord))
            {
                return Task.CompletedTask;
            }
            
            _logger.LogInformation($"Delivery order [{deliveryOrder.Id}] status has changed to {deliveryStatus}.");
            var request = new UpdateDeliveryStatusRequest
            {
                DeliveryStatus = deliveryStatus,
                OrderId = deliveryOrder.Id,
                ExpectedDeliveryDate = deliveryOrder.ExpectedDeliverTime,
            };

            // The actual delivery time is sent only once the delivery is Delivered; for other
            // statuses it stays unset and storage receives that unset value.
            if (deliveryOrder.DeliveryStatus == DeliveryStatus.Delivered)
            {
                request.ActualDeliveryTime = deliveryOrder.ActualDeliverTime;
            }

            // Storage is updated before the request is sent, and the task is returned unawaited,
            // so an HTTP failure reaches the caller while the cache already holds the new status.
            _storage.UpdateDeliveryStatus(cachedRecord, deliveryStatus, request.ActualDeliveryTime);
            return _httpClient.UpdateDeliveryStatusAsync(request);
        }

        /// <summary>
        /// Same guards as the status update; when they pass, the record is marked closed locally
        /// before the remote close request is built.
        /// </summary>
        public Task CloseDeliveryOrderAsync(IDeliveryOrder deliveryOrder)
        {
            var cachedRecord = _storage.GetByDeliveryId(deliveryOrder.DeliveryId);
            var deliveryStatus = deliveryOrder.GetExtendedDeliveryStatus();

            if (cachedRecord is null
                || DeliveryStatusHasNotChanged(cachedRecord.OrderInfo.DeliveryStatus, deliveryStatus)
                || !IsCachedRecordHasDHGuest(cachedRecord))
            {
                return Task.CompletedTask;
            }
            
            _logger.LogInformation($"Delivery order [{deliveryOrder.Id}] was closed.");
            cachedRecord.ClosedAt = DateTimeOffset.UtcNow;
            // The actual delivery time is stored as null on close.
            _storage.UpdateDeliveryStatus(cachedRecord, deliveryStatus, null);

            if (deliveryOrder.Client is not null)
            {
                // Runs before the request so a corrected main phone is in place when the client is
                // mapped below.
                SyncGuestPhoneNumber(deliveryOrder.Client);
            }
            
            var request = new CloseDeliveryOrderRequest
            {
                Delivery = deliveryOrder.MapToDelivery(),
                Order = deliveryOrder.MapToOrder(),
                CrmId = _crmId
            };

            return _httpClient.CloseDeliveryOrderAsync(request);
        }

        /// <summary>
        /// Records a wallet payment for a cached order; uncached orders are ignored.
        /// </summary>
        public Task PayOrderAsync(Guid orderId, Guid transactionId, decimal sum)
        {
            var cachedRecord = _storage.GetById(orderId);
            if (cachedRecord is null)
            {
                return Task.CompletedTask;
            }

            // The transaction id is stored first because CancelPaymentAsync and RefundOrderAsync
            // read it back from the cache record.
            _storage.SetTransactionId(cachedRecord, transactionId);

            var request = new PayOrderRequest
            {
                OrderId = orderId,
                TransactionId = transactionId,
                Payment = new WalletPayment
                {
                    Sum = sum,
                    WalletId = cachedRecord.GuestInfo.WalletId
                }
            };
            
            return _httpClient.PayOrderAsync(request);
        }

        /// <summary>
        /// Cancels the payment using the transaction id saved by PayOrderAsync; uncached orders are
        /// ignored.
        /// </summary>
        public Task CancelPaymentAsync(Guid orderId)
        {
            var cachedRecord = _storage.GetById(orderId);
            if (cachedRecord is null)
            {
                return Task.CompletedTask;
            }

            var request = new CancelPaymentRequest
            {
                OrderId = orderId,
                TransactionId = cachedRecord.GetTransactionId()
            };
            
            return _httpClient.CancelPaymentAsync(request);
        }

        /// <summary>
        /// Refunds using the stored transaction id; called by DeleteOrderAsync when a loyalty
        /// payment was storned.
        /// </summary>
        public Task RefundOrderAsync(Guid orderId)
        {
            var cachedRecord = _storage.GetById(orderId);
            if (cachedRecord is null)
            {
                return Task.CompletedTask;
            }

            var request = new RefundOrderRequest
            {
                OrderId = orderId,
                TransactionId = cachedRecord.GetTransactionId()
            };
            
            return _httpClient.RefundOrderAsync(request);
        }

        /// <summary>
        /// Only cached orders are aborted remotely; the request carries just the order id.
        /// </summary>
        public Task AbortOrderAsync(Guid orderId)
        {
            var cachedRecord = _storage.GetById(orderId);
            if (cachedRecord is null)
            {
                return Task.CompletedTask;
            }

            var request = new AbortOrderRequest
            {
                OrderId = orderId
            };
            
            return _httpClient.AbortOrderAsync(request);
        }

        /// <summary>
        ///     Вызвается, когда гость добавляется в заказ.
        ///     Метод определяет нужно ли добавлять программу лояльности при добавлении гостя в заказ.
        ///     Или указывать гостя при создании заказа для дальнейшего применения программы лояльности.
        /// </summary>
        public async Task<bool> UpsertOrderWithGuestAsync(Guid orderId, GuestInfo guestInfo, IOperationService operationService)
        {
            // Stays false until the customer is actually added; the finally block uses it to
            // decide on rollback.
            var hasGuestAddedSuccessfully = false;
            var discountActions = new DiscountActions();
            var order = operationService.GetOrderById(orderId);
            // When CreateOrderAsync throws, this variable is still null at the finally block, and
            // that null is what RemoveGuestFromOrder receives.
            var cachedRecord = _storage.GetById(orderId); // Попытка найти заказ в кэше по orderId.
            try
            {
                // Заказ еще не сохранен в кэше, пробуем создать.
                if (cachedRecord is null)
                {
                    // Создание заказа и получение скидок для заказа.
                    var createOrderResponse = await _httpClient
                        .CreateOrderAsync(new CreateOrderRequest
                        {
                            CrmId = _crmId,
                            GuestId = guestInfo.GuestId.Value,
                            Order = order.MapToOrder()
                        });
                    
                    // Обновление: получен результат лояльности.
                    guestInfo.Rewards = createOrderResponse.LoyaltyCalculationResult.LoyaltyResult.ProgramResults
                        .Select(am => am.MapToRewardInfo(am.AvailableRewards.FirstOrDefault())).Where(ri => ri != null)
                        .ToList();
                    var discounts = createOrderResponse.LoyaltyCalculationResult.LoyaltyResult.ProgramResults.Select(am => am.MapToDiscountInfo())
                        .Where(di => di != null).ToList();

                    // Сохранение в кэше гостя вместе с заказом.
                    SaveGuestWithOrder(order, guestInfo);
                    // Формирование записи кэша для заказа с гостем.
                    cachedRecord = order.MapToOrderCache(guestInfo, false);
                    // Получение действий с примененными скидками.
                    discountActions = _discountService.GetDiscountActions(cachedRecord, discounts);

                }
                else
                {
                    // Обновление кэшированного заказа с сохранением награды по кампаниям и применения скидок.
                    var orderToCache = order.MapToOrderCache(guestInfo, false);
                    // These fields are copied from the old record so the rebuilt record keeps
                    // applied discounts, rewards, pending rewards and close time.
                    orderToCache.AppliedDiscounts = cachedRecord.AppliedDiscounts;
                    orderToCache.LoyaltyDiscountTypeIds = cachedRecord.LoyaltyDiscountTypeIds;
                    orderToCache.AppliedRewards = cachedRecord.AppliedRewards;
                    orderToCache.RewardsToAdd = cachedRecord.RewardsToAdd;
                    orderToCache.ClosedAt = cachedRecord.ClosedAt;
                    _storage.UpdateData(orderToCache, order);
                    
                    // Обновление заказа, чтобы получить актуальный список скидок по кампаниям.
                    var result = await UpdateOrderAsync(order, orderToCache);
                    // A response without loyalty or program results yields an empty discount list,
                    // so GetDiscountActions only sees the cached state.
                    var discounts = result.LoyaltyResult?.ProgramResults?.Select(p => p.MapToDiscountInfo())
                        .Where(di => di != null).ToList() ?? new List<DiscountInfo>();
                    cachedRecord = orderToCache;
                    discountActions = _discountService.GetDiscountActions(cachedRecord, discounts);
                }

                // Binding happens before the customer is added, so a failed add below is undone by
                // the finally block.
                _storage.BindGuest(cachedRecord);

                // Добавление гостя в заказ.
                hasGuestAddedSuccessfully = TryAddCustomer(order, guestInfo, operationService);

                if (hasGuestAddedSuccessfully)
                {
                    // если указали гостя, то пробуем применить все скидки
                    _discountService.ApplyDiscounts(order, cachedRecord, operationService, discountActions);
                }

                return hasGuestAddedSuccessfully; // Ворзращается флаг об успешном добавлении пользователя, чтобы обновить состояние в касс. 
            }
            catch (Exception exception)
            {
                // Логирование не обработанных исключений.
                _logger.LogError($"Failed to add guest with id [{guestInfo.GuestId}] in order [{orderId}].", exception);
                // Any exception ends with false, and the finally block then removes the guest from
                // the cached order.
                return hasGuestAddedSuccessfully;
            }
            finally
            {
                // В случае если гость не был добавлен, то гость удаляется из заказа в кэше.
                if (!hasGuestAddedSuccessfully)
                {
                    _logger.LogInformation($"Failed to add guest with id [{guestInfo.GuestId}] in order [{orderId}]. " +
                        "Rolling back changes and trying to remove guest from order.");
                    // Runs for every false outcome, including a normal return where TryAddCustomer
                    // reported failure.
                    _storage.RemoveGuestFromOrder(cachedRecord);
                }
            }
        }

        /// <summary>
        /// Upserts a fresh cache record for the order with this guest, replacing any existing one.
        /// </summary>
        public void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo)
        {
            _storage.UpsertOrder(order.MapToOrderCache(guestInfo, false));
            _logger.LogInformation($"Guest [{guestInfo.GuestId}] was added to the order [{order.Id}].");
        }

        /// <summary>
        /// Handles an order event: new orders with an origin name become table orders, cached
        /// orders are processed only when their hash changed, and every exception is logged and
        /// swallowed.
        /// </summary>
        public async Task ProcessOfflineOrderAsync(IOrder order)
        {
            try
            {
                var cachedRecord = _storage.GetById(order.Id);
                if (cachedRecord == null)
                {
                    // Uncached orders without an origin name are not tracked at all.
                    if (string.IsNullOrEmpty(order.OriginName))
                    {
                        return;
                    }
                    
                    await CreateTableOrderAsync(order);
                    return;
                }
                
                if (OrderHasNotChanged(cachedRecord, order))
                {
                    return;
                }
                
                // Guest removal runs before the status update and loyalty recalculation so the
                // recalculation sees the cache without the removed guest.
                await RemoveGuestIfRequiredAsync(order, cachedRecord);

                _storage.UpdateOrderStatus(order);
                await ProcessUpdateOrderAsync(order, cachedRecord);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, ex);
            }
        }

        /// <summary>
        /// Creates a cache record for a table order from its first customer and, for loyalty
        /// members, creates the order remotely and applies the returned loyalty.
        /// </summary>
        public async Task CreateTableOrderAsync(IOrder order)
        {
            // FirstOrDefault over an empty customer list gives Guid.Empty, which the check below
            // treats as no guest.
            Guid? guestId = order.CustomerIds.FirstOrDefault();
            if (guestId == null || guestId == Guid.Empty)
            {
                return;
            }
            
            var client = _pluginContextService.TryGetClientById(guestId.Value);
            if (client is null)
            {
                return;
            }
            
            var clientPhoneNumber = client.Phones.FirstOrDefault(phone => phone.IsMain)?.Value;
            var guestPhoneNumber = GetNormalizedPhoneNumber(clientPhoneNumber);
            
            var isLoyaltyMember = await CheckIsGuestLoyaltyMemberAsync(guestPhoneNumber);
            // The membership result is stored as IsAdded; members also get IsDhMember set just
            // below.
            var guestInfo = CreateGuestInfo(guestPhoneNumber, client.Id, isLoyaltyMember);
            if (!isLoyaltyMember)
            {
                _logger.LogInformation($"Order for table [{order.Id}] was created.");
                _storage.UpsertOrder(order.MapToOrderCache(guestInfo, true));
                return;
            }

            guestInfo.IsDhMember = true;

            var dataToSave = order.MapToOrderCache(guestInfo, true);
            // The record is cached and bound before the remote call; an exception from the call or
            // from applying loyalty propagates to the caller with this record left in place.
            _storage.UpsertOrder(dataToSave);
            _storage.BindGuest(dataToSave);
            
            var request = new CreateOrderRequest
            {
                CrmId = _crmId,
                GuestId = guestId.Value,
                Order = order.MapToOrder()
            };
            var result = await _httpClient.CreateOrderAsync(request);
            
            ApplyLoyaltyToExternalOrder(order, dataToSave, result.Bonuses, result.AppliedRewards);
            _logger.LogInformation($"Order for table [{order.Id}] with loyalty program member was created.");
        }

        /// <summary>
        ///     Добавить способ оплаты
        /// </summary>
        /// <param name="orderId">Id заказа</param>
        /// <param name="bonusSum">Сумма бонусов для оплаты</param>
        /// <param name="operationService">Сервис OperationService</param>
        public void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService)
        {
            // Only cached orders get the payment type; others return without trying.
            var cachedRecord = _storage.GetById(orderId);
            if (cachedRecord is null)
            {
                return;
            }
            
            var order = operationService.GetOrderById(orderId);

            var paymentAdded = false;
            // Stops at the first successful attempt; if all nine attempts fail, the exception
            // below is thrown.
            for (var i = 1; !paymentAdded && i < RetryCount; i++)
            {
                _logger.LogInformation($"Try to add DH payment type in order: [{orderId}] with sum [{bonusSum}]. Attempt: {i}.");
                paymentAdded = _paymentService.TryAddDhPaymentTypeInOrder(order, bonusSum, operationService);
            }

            if (!paymentAdded)
            {
                throw new FailToAddPaymentTypeException(orderId);
            }

            _logger.LogInformation("Payment type was added.");
        }

        /// <summary>
        /// Closes a cached order whose hash changed, then syncs the guest's phone and marks the
        /// record closed.
        /// </summary>
        public async Task CloseOrderAsync(IOrder order)
        {
            var cachedRecord = _storage.GetById(order.Id);
            if (cachedRecord is null)
            {
                return;
            }

            if (OrderHasNotChanged(cachedRecord, order))
            {
                return;
            }
            
            _logger.LogInformation("Start closing order...");
            // Storage is updated before the remote close; if the close fails, the exception is
            // logged and rethrown and ClosedAt stays unset.
            _storage.UpdateOrderStatus(order);

            var request = new CloseOrderRequest
            {
                CrmId = _crmId,
                Order = order.MapToOrder()
            };
            
            try
            {
                await _httpClient.CloseOrderAsync(request);
            }
            catch(Exception exception)
            {
                _logger.LogError(exception.Message, exception);
                throw;
            }

            // Phone sync runs only after a successful remote close and only when the record has a
            // guest.
            if (cachedRecord.GuestInfo?.GuestId is not null)
            {
                var client = _pluginContextService.GetClientById(cachedRecord.GuestInfo.GuestId.Value);
                if (client is not null)
                {
                    SyncGuestPhoneNumber(client);
                }
            }

            cachedRecord.ClosedAt = DateTimeOffset.UtcNow;
            _storage.UpdateData(cachedRecord, order);
            _logger.LogInformation("Order has been closed");
        }
        
        /// <summary>
        /// Recalculates loyalty for a cached order with a guest, then aligns the order's discounts
        /// and rewards with the result; orders without a guest are left as they are.
        /// </summary>
        public async Task ProcessUpdateOrderAsync(IOrder order, OrderCache cachedRecord)
        {
            try
            {
                if (cachedRecord.GuestInfo is not null)
                {
                    // The order is reloaded so the update request reflects its current state
                    // rather than the event snapshot.
                    order = _pluginContextService.GetOrderById(order.Id);
                    var result = await UpdateOrderAsync(order, cachedRecord);

                    // Получение наград по результату.
                    var rewards = result.LoyaltyResult?.ProgramResults?.Select(p => p.MapToRewardInfo(p.AvailableRewards.FirstOrDefault())).Where(ri => ri != null).ToList();
                    // When the response has no loyalty result, the list is null and that null is
                    // passed on.
                    cachedRecord.UpdateGuestRewards(rewards);

                    // Применении скидок по результату.
                    var discounts = result.LoyaltyResult?.ProgramResults?.Select(p => p.MapToDiscountInfo())
                        .Where(di => di != null).ToList() ?? new List<DiscountInfo>();
                    
                    _discountService.RemoveUnavailableDiscounts(order, cachedRecord);
                    var discountActions = _discountService.GetDiscountActions(cachedRecord, discounts);
                    var isAnyDiscountChanged = false;
                    if (!discountActions.DiscountsToRemove.IsNullOrEmpty() ||
                        !discountActions.DiscountsToAdd.IsNullOrEmpty() ||
                        !discountActions.DiscountsToUpdate.IsNullOrEmpty())
                    {
                        // Discounts are applied only if the order open for editing is this order;
                        // the flag is set either way.
                        _pluginContextService.TryEditCurrentOrder((ctx) =>
                        {
                            if (ctx.order.Id == order.Id)
                            {
                                _discountService.ApplyDiscounts(ctx.order, cachedRecord, ctx.operationService, discountActions);
                            }
                        });
                        isAnyDiscountChanged = true;
                    }
                    
                    // Есть ли награды, которые не могут собраться.
                    var areAnyUnavailableRewards = cachedRecord.AppliedRewards?.Any(ar => cachedRecord.GuestInfo.Rewards?.Any(r => r.MarketingCampaignId == ar.MarketingCampaignId) != true);
                    var areAnyChangeRewards = UpdateRewardsCache(order, cachedRecord);
                    var areAnyRewardChanged = false;
                    // && binds tighter than ||, so this reads (has value and true) or
                    // areAnyChangeRewards.
                    if (areAnyUnavailableRewards.HasValue && areAnyUnavailableRewards.Value || areAnyChangeRewards)
                    {
                        _pluginContextService.TryEditCurrentOrder(_rewardService.RemoveUnavailableRewards);
                        areAnyRewardChanged = true;
                    }

                    // Pending rewards were sent in UpdateOrderAsync above, so they are cleared.
                    cachedRecord.RewardsToAdd = null;
                    
                    // The cache is written here only when no discount or reward edit was
                    // requested.
                    if (!isAnyDiscountChanged && !areAnyRewardChanged)
                    {
                        _storage.UpdateData(cachedRecord, order);
                    }
                }
            }
            catch (Exception exception)
            {
                _logger.LogError(exception.Message, exception);
                throw;
            }
        }

        /// <summary>
        /// For a cached order, an unchanged hash makes this a no-op; uncached orders go on, and the
        /// refund and abort calls below are then no-ops themselves.
        /// </summary>
        public async Task DeleteOrderAsync(IOrder order)
        {
            var cachedRecord = _storage.GetById(order.Id);
            if (cachedRecord is not null)
            {
                if (OrderHasNotChanged(cachedRecord, order))
                {
                    return;
                }
            }

            // A refund is requested only when a loyalty payment was storned, and it runs before
            // the abort.
            if (HasStornedLoyaltyPayments(order))
            {
                await RefundOrderAsync(order.Id);
            }

            await AbortOrderAsync(order.Id);
            _storage.UpdateOrderStatus(order);
        }

        /// <summary>
        ///     Check if the order has any storned loyalty pridaro payments
        /// </summary>
        /// <param name="order"></param>
        /// <returns>true if there is even one storned pridaro payment, else - false</returns>
        private bool HasStornedLoyaltyPayments(IOrder order)
        {
            // A null payment list counts as having no storned loyalty payments.
            var payments = order.Payments;

            if (payments is null)
            {
                return false;
            }

            return payments.Any(payment => payment.Status == PaymentStatus.Storned
                                             && payment.Type?.Name == Constants.PridaRoPaymentTypeName);
        }

        /// <summary>
        /// Marks applied rewards whose item and product are both gone from the order for deletion
        /// and reports whether any were marked. For example, with rewards on items A and B and only
        /// A left in the order, B gets ShouldDelete and the result is true.
        /// </summary>
        private bool UpdateRewardsCache(IOrder order, OrderCache cachedRecord)
        {
            var isAnyRewardChanged = false;
            var orderItems = order.Items.OfType<IOrderProductItem>();
            // Keyed by item id; two matching rewards with the same item id make ToDictionary
            // throw.
            var itemsRewards = cachedRecord.AppliedRewards?.Where(ar => !orderItems.Any(oi => oi.Id == ar.ItemId || oi.Product.Id == ar.Product.Id))
                .ToDictionary(r => r.ItemId.Value, r => r);
            // Nothing applied or nothing missing returns false without touching storage.
            if (cachedRecord.AppliedRewards.IsNullOrEmpty() || itemsRewards.IsNullOrEmpty())
            {
                return isAnyRewardChanged;
            }
            
            foreach (var appliedReward in cachedRecord.AppliedRewards)
            {
                if (itemsRewards.TryGetValue(appliedReward.ItemId.Value, out var reward))
                {
                    appliedReward.ShouldDelete = true;
                    isAnyRewardChanged = true;
                }
            }

            // The record is saved only when at least one reward was marked.
            _storage.UpdateData(cachedRecord, order);
            return isAnyRewardChanged;
        }
        
        /// <summary>
        /// Builds the update request with the guest id, the pending rewards still present in the
        /// order and delivery data for delivery orders, and returns the HTTP task unawaited.
        /// </summary>
        private Task<LoyaltyCalculationResponse> UpdateOrderAsync(IOrder order, OrderCache cachedRecord)
        {
            RewardDto[] selectedRewards = null;
            if (!cachedRecord.RewardsToAdd.IsNullOrEmpty())
            {
                var orderItems = order.Items.OfType<IOrderProductItem>();
                // Each pending reward is tied to the order item that has its item id. A reward
                // whose item is no longer in the order is not sent.
                selectedRewards = cachedRecord.RewardsToAdd
                    .Where(g => orderItems.Any(i => i.Id == g.ItemId))
                    .Select(g => new RewardDto
                    {
                        Id = g.Id,
                        OrderItemPositionId = orderItems.FirstOrDefault(i => i.Id == g.ItemId)!.Id
                    }).ToArray();
            }
            
            var request = new UpdateOrderRequest
            {
                CrmId = _crmId,
                Order = order.MapToOrder(),
                GuestId = cachedRecord.GetGuestId(),
                SelectedRewards = selectedRewards
            };

            // Delivery orders carry their delivery block as well; other orders send only the
            // order.
            if (order is IDeliveryOrder deliveryOrder)
            {
                request.Delivery = deliveryOrder.MapToDelivery();
            }

            return _httpClient.UpdateOrderAsync(request);
        }

        private async Task<bool> CheckIsGuestLoyaltyMemberAsync(string guestPhoneNumber)
        {
            var response = await _httpClient.CheckIsGuestLoyaltyMemberAsync(new CheckIsGuestLoyaltyMemberRequest
            {
                CrmId = _crmId,
                Phone = guestPhoneNumber
            });

            return response.IsLoyaltyMember;
        }

        /// <summary>
        /// Wraps the membership check so any failure is logged against the delivery id and treated
        /// as a non-member.
        /// </summary>
        private async Task<bool> IsGuestLoyaltyMemberAsync(string guestPhoneNumber, Guid deliveryId)
        {
            try
            {
                return await CheckIsGuestLoyaltyMemberAsync(guestPhoneNumber);
            }
            catch (Exception exception)
            {
                _logger.LogError($"Error checking loyalty membership for order with delivery ID '{deliveryId}'.",
                    exception);
                return false;
            }
        }
        
        /// <summary>
        /// Compares the hash stored in the cache with one computed from the current order; equal
        /// hashes mark the event as a repeat.
        /// </summary>
        private static bool OrderHasNotChanged(OrderCache cachedRecord, IOrder order)
        {
            return cachedRecord.OrderInfo.OrderHash.Equals(OrderHashHelper.GetOrderHash(order));
        }
        
        private static bool DeliveryStatusHasNotChanged(DhDeliveryStatus first, DhDeliveryStatus second)
        {
            return first == second;
        }

        /// <summary>
        /// Finds the guest in the client list, creating it when missing, and adds it to the order
        /// in a new edit session. Any exception is logged and reported as false.
        /// </summary>
        private bool TryAddCustomer(IOrder order, GuestInfo guestInfo, IOperationService operationService)
        {
            try
            {
                var client = operationService.TryGetClientById(guestInfo.GuestId!.Value);
                if (client is null)
                {
                    _logger.LogInformation($"Guest [{guestInfo.GuestId}] was not found in RMS. Try to create guest");
                    client = CreateGuest(guestInfo, operationService);
                }
                
                _logger.LogInformation($"Try to add guest with id [{guestInfo.GuestId}] in order [{order.Id}].");

                // The edit session is created before AddClientToOrder is called.
                operationService.CreateEditSession();
                return operationService.AddClientToOrder(order, client, operationService.GetDefaultCredentials());
            }
            catch (Exception e)
            {
                _logger.LogError(e.Message);
                return false;
            }
        }
        
        private IClient CreateGuest(GuestInfo guestInfo, IOperationService operationService)
        {
            // A blank first name is replaced by "-", and the only phone is the guest's number,
            // marked as main.
            return operationService.CreateClient(guestInfo.GuestId!.Value,
                string.IsNullOrWhiteSpace(guestInfo.FirstName) ? "-" : guestInfo.FirstName,
                new List<PhoneDto>
                {
                    new()
                    {
                        IsMain = true,
                        PhoneValue = guestInfo.PhoneNumber
                    }
                },
                null!,
                DateTime.Now,
                operationService.GetDefaultCredentials()
            );
        }
        
        private GuestInfo CreateGuestInfo(string phoneNumber, Guid guestId, bool isAdded)
        {
            return new GuestInfo
            {
                PhoneNumber = phoneNumber,
                GuestId = guestId,
                IsAdded = isAdded
            };
        }

        /// <summary>
        /// Removes the guest only when the cache holds a guest id that is not among the order's
        /// customers. Cached X with X in the order returns at the first check, and a null cached id
        /// returns at the second. Cached X with X absent sets customer to Guid.Empty and
        /// isNotGuestPresent to true, so it goes on.
        /// </summary>
        private async Task RemoveGuestIfRequiredAsync(IOrder order, OrderCache cachedRecord)
        {
            var cachedGuestId = cachedRecord.GetGuestId();
            var customer = order.CustomerIds.FirstOrDefault(c => c == cachedGuestId);
            var isNotGuestPresent = customer == Guid.Empty && cachedGuestId is not null;
            if (cachedGuestId == customer) return;
            if ((customer != Guid.Empty || cachedGuestId is null) &&!isNotGuestPresent) return;

            _logger.LogInformation("Remove guest from order cause guest ID mismatch." +
                $" Order ID: [{order.Id}], Cached Guest ID: [{cachedRecord.GetGuestId()}], Order Guest ID: [{customer}]");

            var request = new RemoveGuestFromOrderRequest
                {
                    OrderId = order.Id,
                };

            // The guest is removed remotely first, then loyalty is taken off the open order, and
            // only then is the cache cleared.
            await _httpClient.RemoveGuestAsync(request);
                
            _pluginContextService.TryEditCurrentOrder(ctx => 
            {
                _pluginContextService.ExecuteContinuousOperation(operations =>
                {
                    _rewardService.RemoveAppliedLoyalty(cachedRecord, ctx.order, ctx.operationService);
                });
            });
            _storage.RemoveGuestFromOrder(cachedRecord);
        }

        private bool IsCachedRecordHasDHGuest(OrderCache cachedRecord)
        {
            // Only a stored guest with IsDhMember set counts; a record without a guest returns
            // false.
            return cachedRecord.GuestInfo is { IsDhMember: true };
        }
        
        private string GetNormalizedPhoneNumber(string clientPhoneNumber)
        {
            // The universal normalization is tried first, and the plain one is used only when it
            // returns an empty or blank result.
            var phoneNumber = PhoneUtils.NormalizeUniversalPhoneNumber(clientPhoneNumber);
            if (string.IsNullOrWhiteSpace(phoneNumber))
            {
                phoneNumber = PhoneUtils.NormalizePhoneNumber(clientPhoneNumber);
            }

            return phoneNumber;
        }

        /// <summary>
        /// A null or zero bonus adds no payment; a non-zero bonus goes through AddPaymentType,
        /// which throws if all attempts fail.
        /// </summary>
        private void ApplyLoyaltyToExternalOrder(IOrder order, OrderCache cachedRecord, decimal? bonuses,
            IReadOnlyCollection<AppliedRewardDto> appliedRewards)
        {
            _logger.LogInformation($"Applying loyalty to order [{order.Id}].");
            
            if (bonuses.HasValue && bonuses.Value != decimal.Zero)
            {
                AddPaymentType(order.Id, bonuses.Value, _pluginContextService.GetOperationService());
            }

            if (!appliedRewards.IsNullOrEmpty())
            {
                _rewardService.ApplyRewardsToExternalOrder(order, cachedRecord, appliedRewards);
            }
        }

        private void RemovePaymentType(IOrder order, IOperationService operationService)
        {
            var paymentRemoved = false;
            // Same bounded loop as AddPaymentType, here removing the payment type.
            for (var i = 1; !paymentRemoved && i < RetryCount; i++)
            {
                _logger.LogInformation($"Try to remove DH payment type from order [{order.Id}]. Attempt: {i}.");
                paymentRemoved = _paymentService.TryRemoveDhPaymentTypeFromOrder(order, operationService);
            }

            if (!paymentRemoved)
            {
                throw new InvalidOperationException($"Failed to remove DH payment type from order [{order.Id}] after {RetryCount} attempts.");
            }
        }

        /// <summary>
        /// Undoes loyalty applied after a successful create call: the payment type is always
        /// removed, and rewards only when the response listed any. Errors are logged and not
        /// rethrown.
        /// </summary>
        private void RemoveAppliedLoyalty(IDeliveryOrder deliveryOrder, OrderCache cachedRecord, CreateDeliveryOrderResponse createDeliveryOrderResponse)
        {
            // A null response means the create call never returned, so nothing was applied to the
            // order.
            if (createDeliveryOrderResponse == null)
            {
                return;
            }
            
            try
            {
                var operationService = _pluginContextService.GetOperationService();
                var order = operationService.GetOrderById(deliveryOrder.Id);

                RemovePaymentType(order, operationService);
                
                if (createDeliveryOrderResponse.AppliedRewards.IsNullOrEmpty())
                {
                    return;
                }
                
                _rewardService.RemoveAppliedLoyalty(cachedRecord, order, operationService);
            }
            catch (Exception exception)
            {
                _logger.LogError($"Error removing applied DH loyalty for delivery order [{deliveryOrder.DeliveryId}].", exception);
            }
        }

        [Obsolete]
        private void SyncGuestPhoneNumber(IClient client)
        {
            var clientPhone = client.Phones.FirstOrDefault(p => p.IsMain);
            // A missing main phone, empty numbers and numbers that are already valid are left
            // unchanged.
            if (string.IsNullOrWhiteSpace(clientPhone?.Value) || PhoneUtils.IsNumberValid(clientPhone.Value))
            {
                return;
            }

            var validNumber = string.Concat("+", clientPhone.Value);

            try
            {
                if (!PhoneUtils.IsNumberValid(validNumber))
                {
                    _logger.LogError($"У гостя с идентификатором: [{client.Id}] и номером: " +
                                     $"[{clientPhone.Value}] необходимо вручную обновить номер телефона");
                    return;
                }
                
                // Every phone whose value equals the main phone gets the corrected number, and the
                // other phones keep their values and main flags.
                var correctPhoneNumbers = client.Phones
                    .Select(p =>
                    {
                        var phoneValue = p.Value == clientPhone.Value ? validNumber : p.Value;
                        return new PhoneDto
                        {
                            IsMain = p.IsMain,
                            PhoneValue = phoneValue
                        };
                    })
                    .ToList();
                
                _pluginContextService.ChangeClientPhones(correctPhoneNumbers, client, _pluginContextService.GetDefaultCredentials());
            }
            catch (Exception)
            {
                // The exception itself is not logged, only the client id and the old number.
                _logger.LogError($"Не удалось обновить номер у клиента с идентификатором: [{client.Id}] и номером: [{clientPhone.Value}]");
            }
        }
    }
}
