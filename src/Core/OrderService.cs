/*
 * Links point-of-sale orders and delivery orders with a remote loyalty service. Each handler first
 * looks up the order in the local Storage cache by order id or delivery id, and usually stops if
 * no record is found. It then changes the POS order through the plugin operations, updates the
 * cached record, and sends a matching request through the HTTP client. Most remote calls block
 * until they finish. Cached order hashes and delivery statuses are used to skip events that
 * changed nothing, and PayOrder stores the transaction id that CancelPayment and RefundOrder later
 * read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Infrastructure;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Mapper;
using Resto.Front.Api.FenviLix.Models.GuestManager.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests;
using Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.Delivery;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using Resto.Front.Api.FenviLix.Utils;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Extensions;

namespace Resto.Front.Api.FenviLix.Core
{
	/// <summary>
	/// Stateless apart from its injected collaborators, so its methods share state only through
	/// Storage and the POS itself.
	/// </summary>
	public sealed class OrderService
	{
		/// <summary>
		/// Upper bound on attempts when adding the loyalty payment item to an order or delivery
		/// order. Each attempt fetches the order again first.
		/// </summary>
		private const int RetryCount = 10;

		private readonly PridaRoHttpClient _httpClient;
		private readonly Storage _storage;
		/// <summary>
		/// Copied once from the CrmId wrapper and sent with every create, close and update request.
		/// </summary>
		private readonly string _crmId;
		private readonly IPluginLogger _logger;

		public OrderService(PridaRoHttpClient httpClient, Storage storage, CrmId crmId, IPluginLogger logger)
		{
			_httpClient = httpClient;
			_storage = storage;
			_crmId = crmId.Value;
			_logger = logger;
		}

		/// <summary>
		/// A delivery order whose delivery id is already cached is ignored, so repeated create
		/// events for the same delivery do nothing.
		/// </summary>
		public void CreateDeliveryOrder(IDeliveryOrder deliveryOrder)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(CreateDeliveryOrder));
			}

			bool orderExists = _storage.GetByDeliveryId(deliveryOrder.DeliveryId) != null;
			if (orderExists)
			{
				return;
			}

			// Null when the order has no client or the client has no main phone. The null is still
			// passed on to the membership check.
			string guestPhoneNumber = deliveryOrder.Client?.Phones
				.FirstOrDefault(phone => phone.IsMain)?.Value.NormalizePhoneNumber();

			// Orders from non-members are cached as plain records and never sent to the remote
			// service.
			if (!CheckIsGuestLoyaltyMember(guestPhoneNumber))
			{
				_logger.LogInformation($"Delivery order with delivery id [{deliveryOrder.DeliveryId}] was created.");
				_storage.AddDeliveryOrder(deliveryOrder.MapToOrderCache());
				return;
			}

			string dhBonusSumString = PluginContext.Operations.TryGetOrderExternalDataByKey(
				deliveryOrder,
				Constants.BonusSumKey);

			// An order with a non-empty origin name is cached as having an added guest.
			bool isGuestAdded = !string.IsNullOrEmpty(deliveryOrder.OriginName);
			CreateDeliveryOrderRequest createDeliveryRequest = new CreateDeliveryOrderRequest
			{
				Delivery = deliveryOrder.MapToDelivery(),
				Order = deliveryOrder.MapToOrder(),
				CrmId = _crmId,
				GuestPhoneNumber = guestPhoneNumber
			};

			// The bonus sum is read from the order's external data. An unparsable value logs an
			// error and returns before anything is cached or sent, and a negative value throws. A
			// positive value adds the loyalty payment item first. Zero is still sent as
			// HoldBonuses, for example "0" gives HoldBonuses = 0 with no payment item.
			if (!string.IsNullOrEmpty(dhBonusSumString))
			{
				if (!decimal.TryParse(dhBonusSumString, out decimal bonusSum))
				{
					_logger.LogError("Invalid bonus sum in order.");
					return;
				}
				if (bonusSum < decimal.Zero)
				{
					throw new NegativeBonusSumException();
				}
				if (bonusSum > decimal.Zero)
				{
					AddDhPaymentTypeInDeliveryOrder(deliveryOrder.Id, deliveryOrder, bonusSum);
				}
				createDeliveryRequest.HoldBonuses = bonusSum;
			}

			_logger.LogInformation($"PridaRo delivery order [{deliveryOrder.DeliveryId}] was created.");
			OrderCache order = deliveryOrder.MapToOrderCache(true, isGuestAdded);

			// The order is cached and its guest bound before the remote create, so the local
			// record exists whatever the remote result.
			_storage.AddDeliveryOrder(order);
			_storage.BindGuest(order);

			try
			{
				_httpClient.CreateDeliveryOrderAsync(createDeliveryRequest).GetAwaiter().GetResult();
			}
			catch (Exception exception)
			{
				// If the remote create fails, the POS order is deleted with the default
				// credentials and the error is logged rather than rethrown.
				PluginContext.Operations.DeleteOrder(deliveryOrder, PluginContext.Operations.GetDefaultCredentials());
				_logger.LogError(exception.Message, exception);
			}

			// The exit log is written only on this path. Every early return above skips it.
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(CreateDeliveryOrder));
			}
		}

		/// <summary>
		/// Runs only for cached delivery orders whose status differs from the cached one.
		/// </summary>
		public void UpdateDeliveryOrderStatus(IDeliveryOrder deliveryOrder)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(UpdateDeliveryOrderStatus));
			}

			OrderCache cachedOrder = _storage.GetByDeliveryId(deliveryOrder.DeliveryId);

			if (cachedOrder == null || DeliveryStatusHasNotChanged(cachedOrder.OrderInfo.DeliveryStatus, deliveryOrder.DeliveryStatus))
			{
				return;
			}

			_logger.LogInformation($"Delivery order [{deliveryOrder.Id}] status has changed to {deliveryOrder.DeliveryStatus}.");
			UpdateDeliveryStatusRequest request = new UpdateDeliveryStatusRequest
			{
				DeliveryStatus = deliveryOrder.DeliveryStatus,
				OrderId = deliveryOrder.Id,
				ExpectedDeliveryDate = deliveryOrder.ExpectedDeliverTime
			};

			// The actual delivery time is sent only when the new status is Closed. For other
			// statuses it stays at the request's default.
			if (deliveryOrder.DeliveryStatus == DeliveryStatus.Closed)
			{
				request.ActualDeliveryTime = deliveryOrder.ActualDeliverTime;
			}

			// The cache takes the new status before the remote call, so the next event with this
			// same status is skipped by the check above.
			_storage.UpdateDeliveryStatus(cachedOrder, deliveryOrder.DeliveryStatus, request.ActualDeliveryTime);
			_httpClient.UpdateDeliveryStatusAsync(request).GetAwaiter().GetResult();

			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(UpdateDeliveryOrderStatus));
			}
		}

		/// <summary>
		/// Uses the same cache and status guard as the status update. It then caches the new status
		/// and sends the full delivery and order mapping.
		/// </summary>
		public void CloseDeliveryOrder(IDeliveryOrder deliveryOrder)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(CloseDeliveryOrder));
			}

			OrderCache cachedOrder = _storage.GetByDeliveryId(deliveryOrder.DeliveryId);

			if (cachedOrder == null || DeliveryStatusHasNotChanged(cachedOrder.OrderInfo.DeliveryStatus, deliveryOrder.DeliveryStatus))
			{
				return;
			}

			_logger.LogInformation($"Delivery order [{deliveryOrder.Id}] was closed.");
			_storage.UpdateDeliveryStatus(cachedOrder, deliveryOrder.DeliveryStatus);

			CloseDeliveryOrderRequest request = new CloseDeliveryOrderRequest
			{
				Delivery = deliveryOrder.MapToDelivery(),
				Order = deliveryOrder.MapToOrder(),
				CrmId = _crmId
			};

			_httpClient.CloseDeliveryOrderAsync(request).GetAwaiter().GetResult();

			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(CloseDeliveryOrder));
			}
		}

		/// <summary>
		/// The transaction id is saved to the cached record before the remote call. CancelPayment
		/// and RefundOrder read it back through GetTransactionId, so they depend on PayOrder having
		/// run for the same order.
		/// </summary>
		public void PayOrder(Guid orderId, Guid transactionId, decimal sum)
		{
			_logger.LogMethodEnter(nameof(PayOrder));

			OrderCache cachedOrder = _storage.GetById(orderId);
			if (cachedOrder == null)
			{
				return;
			}

			// Orders flagged through MarkOrderAsProblematic are refused with an exception instead
			// of being paid.
			if (cachedOrder.OrderInfo.HasProblem)
			{
				throw new OrderHasProblemException();
			}

			_storage.SetTransactionId(cachedOrder, transactionId);

			PayOrderRequest payOrderRequest = new PayOrderRequest
			{
				OrderId = orderId,
				TransactionId = transactionId,
				Payment = new WalletPayment
				{
					Sum = sum,
					WalletId = cachedOrder.GuestInfo.WalletId
				}
			};
			_httpClient.PayOrderAsync(payOrderRequest).GetAwaiter().GetResult();
			_logger.LogMethodExit(nameof(PayOrder));
		}

		/// <summary>
		/// Sends the transaction id stored by PayOrder. An order that is not cached is ignored.
		/// </summary>
		public void CancelPayment(Guid orderId)
		{
			_logger.LogMethodEnter(nameof(CancelPayment));

			OrderCache cachedOrder = _storage.GetById(orderId);
			if (cachedOrder == null)
			{
				return;
			}

			CancelPaymentRequest request = new CancelPaymentRequest
			{
				OrderId = orderId,
				TransactionId = cachedOrder.GetTransactionId()
			};

			_httpClient.CancelPaymentAsync(request).GetAwaiter().GetResult();
			_logger.LogMethodExit(nameof(CancelPayment));
		}

		public void RefundOrder(Guid orderId)
		{
			_logger.LogMethodEnter(nameof(RefundOrder));

			OrderCache cachedOrder = _storage.GetById(orderId);
			if (cachedOrder == null)
			{
				return;
			}

			RefundOrderRequest request = new RefundOrderRequest
			{
				OrderId = orderId,
				TransactionId = cachedOrder.GetTransactionId()
			};

			_httpClient.RefundOrderAsync(request).GetAwaiter().GetResult();
			_logger.LogMethodExit(nameof(RefundOrder));
		}

		/// <summary>
		/// The abort request carries only the order id. The cached record is needed only to confirm
		/// that this service tracks the order.
		/// </summary>
		public void AbortOrder(Guid orderId)
		{
			_logger.LogMethodEnter(nameof(AbortOrder));

			OrderCache cachedOrder = _storage.GetById(orderId);
			if (cachedOrder == null)
			{
				return;
			}

			AbortOrderRequest request = new AbortOrderRequest
			{
				OrderId = orderId
			};

			_httpClient.AbortOrderAsync(request).GetAwaiter().GetResult();
			_logger.LogMethodExit(nameof(AbortOrder));
		}

		/// <summary>
		/// Sets the flag that makes PayOrder throw OrderHasProblemException for this order.
		/// </summary>
		public void MarkOrderAsProblematic(Guid orderId)
		{
			OrderCache cachedOrder = _storage.GetById(orderId);

			if (cachedOrder == null)
			{
				return;
			}

			_storage.MarkOrderAsProblematic(cachedOrder);
		}

		/// <summary>
		/// Returns false and logs the message when any step throws. This includes a GuestInfo
		/// without a GuestId, because its .Value is read.
		/// </summary>
		public bool UpsertOrderWithGuest(Guid orderId, GuestInfo guestInfo, IOperationService operationService)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(UpsertOrderWithGuest));
			}

			try
			{
				IOrder order = operationService.GetOrderById(orderId);
				// Its boolean result is ignored. A failure to attach the client to the order is
				// only logged, and the upsert goes on.
				TryAddCustomer(order, guestInfo, operationService);
				OrderCache cachedOrder = _storage.GetById(orderId);

				if (cachedOrder == null)
				{
					CreateOrderRequest request = new CreateOrderRequest
					{
						CrmId = _crmId,
						GuestId = guestInfo.GuestId.Value,
						Order = order.MapToOrder()
					};
					// The remote result is waited for, so a failed create reaches the catch below and
					// the order is not saved as registered.
					_httpClient.CreateOrderAsync(request).GetAwaiter().GetResult();

					// Only reached after the remote create succeeds, so an order the remote
					// service rejected is never cached.
					SaveGuestWithOrder(order, guestInfo, operationService);
				}
				else
				{
					// An order that is already cached is not created remotely again. Only its
					// cached data is replaced with a fresh mapping that includes the guest.
					OrderCache updatedOrderCache = order.MapToOrderCache(guestInfo);
					_storage.UpdateData(updatedOrderCache);
				}

				// Reads the record again so the guest is bound to whatever Storage now holds, on
				// both the insert and the update branch.
				cachedOrder = _storage.GetById(orderId);
				_storage.BindGuest(cachedOrder);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message);
				return false;
			}

			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(UpsertOrderWithGuest));
			}

			return true;
		}

		/// <summary>
		/// Caches the order with its guest attached. Nothing is sent remotely here.
		/// </summary>
		public void SaveGuestWithOrder(IOrder order, GuestInfo guestInfo, IOperationService operationService)
		{
			OrderCache orderRecord = order.MapToOrderCache(guestInfo);
			_storage.AddOrder(orderRecord);
			_logger.LogInformation($"Guest [{guestInfo.GuestId}] was added to the order [{order.Id}].");
		}

		public void ProcessOfflineOrder(IOrder order)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(ProcessOfflineOrder));
			}

			try
			{
				OrderCache cachedOrder = _storage.GetById(order.Id);

				// An uncached order is treated as new only when it has an origin name. Orders
				// without one are ignored.
				if (cachedOrder == null)
				{
					if (string.IsNullOrEmpty(order.OriginName))
					{
						return;
					}
					CreateTableOrder(order);
					return;
				}
				else
				{
					// Compares the cached hash with a hash of the current order, so events that
					// leave the order unchanged send nothing.
					if (OrderHasNotChanged(cachedOrder, order))
					{
						return;
					}

					RemoveGuestIfRequired(order, cachedOrder);
					_storage.UpdateOrderStatus(order);
					// Sends the update with the guest id kept in the cache and without applied
					// gifts.
					UpdateOrder(order, cachedOrder.GetGuestId(), null);
				}
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message, exception);
			}

			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(ProcessOfflineOrder));
			}
		}

		public void CreateTableOrder(IOrder order)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(CreateTableOrder));
			}

			// Covers both a missing first customer and Guid.Empty; in either case there is no
			// guest to check and nothing is cached.
			Guid? customerId = order.CustomerIds.FirstOrDefault();
			if (customerId is null || customerId == Guid.Empty)
			{
				return;
			}

			IClient client = PluginContext.Operations.TryGetClientById(customerId.Value);

			if (client is null)
			{
				return;
			}

			string guestPhoneNumber = client.Phones.FirstOrDefault(phone => phone.IsMain)?.Value.NormalizePhoneNumber();
			bool isGuestLoyaltyMember = CheckIsGuestLoyaltyMember(guestPhoneNumber);

			// The membership result is stored as IsAdded, so non-member records are cached with
			// IsAdded false.
			GuestInfo guestInfo = CreateGuestInfo(guestPhoneNumber, client.Id, isGuestLoyaltyMember);

			if (!isGuestLoyaltyMember)
			{
				_logger.LogInformation($"Order for table [{order.Id}] was created.");
				_storage.AddOrder(order.MapToOrderCache(guestInfo, true));

				if (FenviLix.s_IsDebugMode)
				{
					_logger.LogMethodExit(nameof(CreateTableOrder));
				}

				return;
			}

			string dhBonusSumString = PluginContext.Operations.TryGetOrderExternalDataByKey(order, Constants.BonusSumKey);

			// Only the member branch marks the guest as a loyalty member.
			guestInfo.IsDhMember = true;
			OrderCache orderRecord = order.MapToOrderCache(guestInfo, true);

			// The record must be cached before SetPayment, because AddPaymentType returns early
			// for orders missing from Storage.
			_storage.AddOrder(orderRecord);
			SetPayment(dhBonusSumString, order.Id, PluginContext.Operations);
			_storage.BindGuest(orderRecord);
			_logger.LogInformation($"Order for table [{order.Id}] with loyalty program member was created.");

			// Fetched again after SetPayment so that the create request includes any payment item
			// just added.
			IOrder updatedOrder = PluginContext.Operations.GetOrderById(order.Id);
			CreateOrderRequest request = new CreateOrderRequest
			{
				CrmId = _crmId,
				GuestId = customerId.Value,
				Order = updatedOrder.MapToOrder()
			};
			_httpClient.CreateOrderAsync(request);

			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(CreateTableOrder));
			}
		}

		/// <summary>
		/// Needs a cached record, and throws FailToAddPaymentTypeException once every attempt has
		/// failed. On success it sends an order update with the cached guest id.
		/// </summary>
		public void AddPaymentType(Guid orderId, decimal bonusSum, IOperationService operationService)
		{
			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodEnter(nameof(AddPaymentType));
			}

			OrderCache cachedOrder = _storage.GetById(orderId);
			if (cachedOrder == null)
			{
				return;
			}

			IOrder orderToUpdate = null;

			bool result = false;
			// The payment submission is tried at most RetryCount times, each time on the order as
			// it is now. Each failure is logged by the try method.
			for (int attempt = 0; !result && attempt < RetryCount; attempt++)
			{
				// Fetched on every attempt so each try works on the POS's latest version of the
				// order.
				orderToUpdate = operationService.GetOrderById(orderId);
				result = TryAddDhPaymentTypeInOrder(orderToUpdate, FenviLix.DhPaymentType, bonusSum, operationService);
			}

			if (!result)
			{
				throw new FailToAddPaymentTypeException(orderId);
			}

			_logger.LogInformation($"Create order with id: {orderId} for PridaRo member.");
			UpdateOrder(orderToUpdate, cachedOrder.GetGuestId());

			if (FenviLix.s_IsDebugMode)
			{
				_logger.LogMethodExit(nameof(AddPaymentType));
			}
		}

		/// <summary>
		/// Re-reads the order from the POS and returns when it is missing or its hash matches the
		/// cache. The cached status is taken from the passed order, and the close request is built
		/// from the re-read one. A failed remote close is only logged.
		/// </summary>
		public void CloseOrder(IOrder order)
		{
			_logger.LogInformation("Start closing order");

			OrderCache cachedOrder = _storage.GetById(order.Id);
			if (cachedOrder == null)
			{
				return;
			}

			IOrder updatedOrder = PluginContext.Operations.TryGetOrderById(order.Id);

			if (updatedOrder == null || OrderHasNotChanged(cachedOrder, updatedOrder))
			{
				return;
			}

			_storage.UpdateOrderStatus(order);
			var request = new CloseOrderRequest
			{
				CrmId = _crmId,
				Order = updatedOrder.MapToOrder()
			};
			try
			{
				_httpClient.CloseOrderAsync(request).GetAwaiter().GetResult();
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message, exception);
			}

			_logger.LogInformation("Order has been closed");
		}

		/// <summary>
		/// Turns each applied gift into a reward pairing its campaign id with the gift product's
		/// id. For example, two gifts give two RewardDto entries, and a null list sends
		/// AppliedRewards as null.
		/// </summary>
		public void UpdateOrder(IOrder order, Guid? guestId, List<GiftInfo>? appliedGifts = null)
		{
			RewardDto[] rewards = null;

			if (appliedGifts is not null)
			{
				rewards = appliedGifts
					.Select(ag => new RewardDto { MarketingCampaignId = ag.MarketingCampaignId, OrderItemId = ag.Product.Id })
					.ToArray();
			}
			
			var request = new UpdateOrderRequest 
			{ 
				CrmId = _crmId, 
				Order = order.MapToOrder(),
				GuestId = guestId,
				AppliedRewards = rewards
			};
			// Only exceptions raised while starting the call are caught here.
			try
			{
				_httpClient.UpdateOrderAsync(request);
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message);
			}
		}

		/// <summary>
		/// Makes the order's gifts match selectedGifts by diffing against the cached list. For
		/// example, cached {A, B} and selected {B, C} adds C and removes A. B is left alone.
		/// </summary>
		public void AddGifts(IOrder order, IOperationService operationService, List<GiftInfo> selectedGifts)
		{
			OrderCache cachedRecord = _storage.GetById(order.Id);

			if (cachedRecord == null)
			{
				return;
			}

			var giftsToAdd = selectedGifts
				.Where(sg => !cachedRecord.AppliedGifts.Contains(sg))
				.ToList();

			var giftsToDelete = cachedRecord.AppliedGifts?.Where(ag => !selectedGifts.Contains(ag)).ToList();

			// Added gift products go on the order's first guest.
			IOrderGuestItem orderGuestItem = order.Guests.FirstOrDefault();

			try
			{
				// Each new gift adds one unit of its product and then the discount linked to it. A
				// gift whose discount type is missing throws before its product is added.
				foreach (var gift in giftsToAdd)
				{
					IDiscountType discountType = operationService.GetDiscountTypeById(gift.BraratroRmsDiscountId.Value);

					if (discountType == null)
					{
						throw new Exception($"Discount with id:{gift.BraratroRmsDiscountId.Value} was not found");
					}

					operationService.AddOrderProductItem(
						amount: decimal.One, 
						product: gift.Product, 
						order: order, 
						receiptGroup: orderGuestItem,
						size: null,
						credentials: operationService.GetDefaultCredentials(),
						course: OrderItemCourse.NotSet,
						overrideActualPrice: null);

					operationService.AddDiscount(discountType, order, operationService.GetDefaultCredentials());
				}

				foreach (var giftToRemove in giftsToDelete)
				{
					// Removal needs three things: the first product item with the gift's product
					// id, the gift's discount type, and an order discount of that type. If any is
					// missing it throws, and nothing is deleted for that gift.
					IOrderRootItem orderItem = order.Items.OfType<IOrderProductItem>()
						.FirstOrDefault(i => i.Product.Id == giftToRemove.Product.Id);

					if (orderItem is null)
					{
						throw new Exception($"Product with id: {giftToRemove.Product.Id} was not found");
					}

					IDiscountType discountType = operationService.GetDiscountTypeById(giftToRemove.BraratroRmsDiscountId.Value);

					if (discountType is null)
					{
						throw new Exception($"Discount type with id: {giftToRemove.BraratroRmsDiscountId.Value} was not found");
					}

					IDiscountItem discountItem = order.Discounts.FirstOrDefault(d => d.DiscountType == discountType);

					if (discountItem is null)
					{
						throw new Exception($"Discount was not found in order: {order.Id}");
					}

					operationService.DeleteOrderItem(order, orderItem, operationService.GetDefaultCredentials());
					operationService.DeleteDiscount(discountItem, order, operationService.GetDefaultCredentials());
				}
			}
			catch (Exception error)
			{
				_logger.LogError("Fail to handle order gifts", error);
				// The error is rethrown after logging. The cache and the remote update below are
				// then skipped, but any POS changes made before the failure stay.
				throw;
			}

			// Only after every POS change succeeds does the cache take the full selection. The
			// remote update then carries only the newly added gifts as rewards.
			cachedRecord.AppliedGifts = selectedGifts;

			_storage.UpdateData(cachedRecord);

			UpdateOrder(order, cachedRecord.GuestInfo.GuestId, giftsToAdd);
		}

		/// <summary>
		/// Blocks on the remote check. The phone may be null when the client has no main phone.
		/// </summary>
		private bool CheckIsGuestLoyaltyMember(string guestPhoneNumber)
		{
			CheckIsGuestLoyaltyMemberRequest request = new CheckIsGuestLoyaltyMemberRequest
			{
				CrmId = _crmId,
				Phone = guestPhoneNumber
			};

			return _httpClient.CheckIsGuestLoyaltyMemberAsync(request).GetAwaiter().GetResult().IsLoyaltyMember;
		}

		/// <summary>
		/// The passed order is replaced on every attempt with a fresh copy fetched by orderId.
		/// After RetryCount failures it throws.
		/// </summary>
		private void AddDhPaymentTypeInDeliveryOrder(Guid orderId, IDeliveryOrder order, decimal paymentSum)
		{
			bool result = false;
			for (int attempt = 0; !result && attempt < RetryCount; attempt++)
			{
				order = PluginContext.Operations.GetDeliveryOrderById(orderId);
				result = TryAddDhPaymentTypeInDeliveryOrder(order, FenviLix.DhPaymentType, paymentSum);
			}

			if (!result)
			{
				throw new FailToAddPaymentTypeException(orderId);
			}
		}

		/// <summary>
		/// Adds the amount as a preliminary payment in its own edit session. Any exception is
		/// logged and reported as false so the caller can retry.
		/// </summary>
		private bool TryAddDhPaymentTypeInDeliveryOrder(IDeliveryOrder deliveryOrder, IPaymentType paymentType,
			decimal paymentSum)
		{
			try
			{
				IEditSession editSession = PluginContext.Operations.CreateEditSession();
				editSession.AddPreliminaryPaymentItem(paymentSum, null, paymentType, deliveryOrder);
				PluginContext.Operations.SubmitChanges(editSession, PluginContext.Operations.GetDefaultCredentials());
				return true;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message);
				return false;
			}
		}

		/// <summary>
		/// Equality of the cached hash with a newly computed one counts as "unchanged".
		/// </summary>
		private static bool OrderHasNotChanged(OrderCache cachedRecord, IOrder order)
		{
			return cachedRecord.OrderInfo.OrderHash.Equals(OrderHashHelper.GetOrderHash(order));
		}

		private static bool DeliveryStatusHasNotChanged(DeliveryStatus first, DeliveryStatus second)
		{
			return first == second;
		}

		/// <summary>
		/// Looks for an existing client by guest id, then by phone. If neither is found it creates
		/// one, then adds the client to the order. Any failure is logged and returns false.
		/// </summary>
		private bool TryAddCustomer(IOrder order, GuestInfo guestInfo, IOperationService operationService)
		{
			try
			{
				IClient existedClient = TryGetClient(guestInfo, operationService);

				if (existedClient == null)
				{
					_logger.LogInformation($"Guest {guestInfo.GuestId} was not found in RMS.");
					existedClient = CreateGuest(guestInfo, operationService);
				}

				_logger.LogInformation($"Try to add guest with id {guestInfo.GuestId} in order.");
				operationService.AddClientToOrder(order, existedClient, operationService.GetDefaultCredentials());
				return true;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message);
				return false;
			}
		}

		private static IClient? TryGetClient(GuestInfo guestInfo, IOperationService operationService)
		{
			return operationService.TryGetClientById(guestInfo.GuestId.Value) ??
				   operationService.TryGetClientByPhone(guestInfo.PhoneNumber, operationService.GetDefaultCredentials());
		}

		/// <summary>
		/// Creates the client with the guest's id and first name, and registers the guest phone as
		/// the main phone.
		/// </summary>
		private IClient CreateGuest(GuestInfo guestInfo, IOperationService operationService)
		{
			return operationService.CreateClient(
				guestInfo.GuestId.Value,
				guestInfo.FirstName,
				new List<PhoneDto>
				{
					new PhoneDto
					{
						IsMain = true,
						PhoneValue = guestInfo.PhoneNumber
					}
				},
				credentials: operationService.GetDefaultCredentials());
		}

		/// <summary>
		/// Empty or zero sums do nothing and unparsable ones are logged. Positive sums become a
		/// payment item through AddPaymentType, and negative ones throw NegativeBonusSumException.
		/// </summary>
		private void SetPayment(string dhBonusSumString, Guid orderId, IOperationService operationService)
		{
			if (string.IsNullOrEmpty(dhBonusSumString))
			{
				return;
			}

			if (!decimal.TryParse(dhBonusSumString, out decimal bonusSum))
			{
				_logger.LogError("Invalid bonus sum in order.");
				return;
			}

			if (bonusSum == decimal.Zero)
			{
				return;
			}

			if (bonusSum > decimal.Zero)
			{
				AddPaymentType(orderId, bonusSum, operationService);
			}

			if (bonusSum < decimal.Zero)
			{
				throw new NegativeBonusSumException();
			}
		}

		/// <summary>
		/// Like the delivery variant, but adds a regular payment item through the given operation
		/// service.
		/// </summary>
		private bool TryAddDhPaymentTypeInOrder(IOrder order, IPaymentType paymentType,
			decimal paymentSum, IOperationService operationService)
		{
			try
			{
				IEditSession editSession = operationService.CreateEditSession();
				editSession.AddPaymentItem(paymentSum, null, paymentType, order);
				operationService.SubmitChanges(editSession, operationService.GetDefaultCredentials());
				return true;
			}
			catch (Exception exception)
			{
				_logger.LogError(exception.Message);
				return false;
			}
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
		/// Removes the guest remotely and from the cache when the cached guest no longer appears
		/// among the order's customers. For example, cached guest G with customers [G] keeps it,
		/// while customers [] or [H] removes it.
		/// </summary>
		private void RemoveGuestIfRequired(IOrder order, OrderCache cachedOrder)
		{
			Guid? customerId = order.CustomerIds.FirstOrDefault(c => c == cachedOrder.GetGuestId());
			if ((customerId is null || customerId == Guid.Empty) && cachedOrder.GetGuestId() != customerId)
			{
				var request = new RemoveGuestFromOrderRequest
				{
					OrderId = order.Id
				};
				_httpClient.RemoveGuestAsync(request).GetAwaiter().GetResult();
				_storage.RemoveGuestFromOrder(cachedOrder);
			}
		}
	}
}
