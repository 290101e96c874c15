/*
 * Connects the loyalty bonus wallet to the front's payment pipeline as a payment system keyed
 * "DhBonus". Cashiers cannot enter a bonus payment by hand; money moves only through PaySilently,
 * which resolves the order guest's wallet and then pays through IPridaRoService. Both
 * emergency-cancel entry points share CancelPaymentInternal, which asks the service to cancel by
 * order id. The service's async calls are run synchronously through SyncRunnerHelper, because
 * every IPaymentProcessor member here is synchronous. Pay and the return methods have empty
 * bodies.
 */
using System;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Helpers;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.UI;
using Resto.Front.Api.Exceptions;

namespace Resto.Front.Api.FenviLix.Core.Processors;

/// <summary>
/// Платёжный процессор для PridaRo.
/// Реализует IPaymentProcessor — платёж обрабатывается на стороне PridaRo.
/// </summary>
public sealed class PridaRoPaymentProcessor : IPaymentProcessor
{
    private readonly IPridaRoService _pridaRoService;
    private readonly IPluginLogger _logger;

    /// <summary>
    /// Both the payment type and the order methods refer to this payment system by this key.
    /// </summary>
    public string PaymentSystemKey => "DhBonus";
    public string PaymentSystemName => "DH Bonus";

    public PridaRoPaymentProcessor(IPridaRoService pridaRoService, IPluginLogger logger)
    {
        _pridaRoService = pridaRoService;
        _logger = logger;
    }

    public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
    {
        // Returns true for any sum, order and context, so the silent path is never refused at this
        // check.
        return true;
    }

    public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
    {
        // Always throws, so manual data entry for this payment type ends here with the cashier
        // pointed to the loyalty button.
        throw new PaymentActionFailedException(
            "Для оплаты бонусами используйте кнопку «ЛОЯЛЬНОСТЬ» в нижней части экрана.", false);
    }

    public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
        IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
        IPaymentDataContext context)
    {
        CancelPaymentInternal(orderId, transactionId, sum);
    }

    public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
        IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
    {
        CancelPaymentInternal(orderId, transactionId, sum);
    }

    public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
        IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
    {
    }

    public void OnPaymentDeleting(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService,
        IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
    {
    }

    public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier,
        IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
    {
        return false;
    }

    public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
        IPointOfSale pointOfSale, IUser cashier, IOperationService operationService,
        IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
    {
    }

    public void PaySilently(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId,
        IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
    {
        _logger.LogInformation($"Start paying silently order with id: {order.Id}");

        try
        {
            // The wallet lookup runs first; if it throws, PayOrderAsync is never called and the
            // error flows into the catch blocks below. RunSync clears the SynchronizationContext
            // while blocking and restores it afterwards.
            SyncRunnerHelper.RunSync(() => _pridaRoService.SetWalletIdAsync(order.Id));
            SyncRunnerHelper.RunSync(() => _pridaRoService.PayOrderAsync(order.Id, transactionId, sum));

            _logger.LogInformation($"Order with id: {order.Id} was payed.");
        }
        catch (Models.PluginModels.Exceptions.BonusPaymentUnavailableException ex)
        {
            _logger.LogWarning($"Bonus payment is unavailable for order with id: {order.Id}.");
            // The unavailability message reaches the cashier unchanged, unlike other errors, which
            // get a prefix.
            throw new PaymentActionFailedException(ex.Message, false);
        }
        catch (Exception ex)
        {
            _logger.LogError($"Error on pay order with id: {order.Id}. Error message : {ex.Message}", ex);
            // Any other failure, including one from the wallet lookup, is logged with the
            // exception and rethrown as a payment failure carrying the original message.
            throw new PaymentActionFailedException("PridaRo payment exception: " + ex.Message, false);
        }
    }

    public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
        IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager,
        IPaymentDataContext context)
    {
    }

    public void ReturnPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId,
        IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
    {
    }

    public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId,
        IPointOfSale pointOfSale, IUser cashier, IReceiptPrinter printer, IViewManager viewManager)
    {
    }

    private void CancelPaymentInternal(Guid? orderId, Guid transactionId, decimal sum)
    {
        // Without an order id there is nothing to cancel, so the method returns without logging or
        // calling the service.
        if (!orderId.HasValue)
        {
            return;
        }

        _logger.LogInformation($"Cancel payment for order [{orderId.Value}], sum: {sum}");

        try
        {
            // Only the order id is sent; the transaction id and sum are used nowhere except the
            // log line above.
            SyncRunnerHelper.RunSync(() => _pridaRoService.CancelPaymentAsync(orderId.Value));
            _logger.LogInformation($"Payment for order [{orderId.Value}] was successfully cancelled.");
        }
        catch (Exception ex)
        {
            // The error is logged and not rethrown, so neither emergency-cancel method lets a
            // service failure escape to the front.
            _logger.LogError($"Failed to cancel payment for order [{orderId.Value}]: {ex.Message}", ex);
        }
    }
}
