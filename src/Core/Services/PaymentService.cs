/*
 * Registers a bonus payment type through an HTTP client, caches the active payment type found for
 * the processor's key, and adds or deletes payment items of that type on orders through edit
 * sessions. SetPaymentProcessor must run first: it stores the processor in a static field shared
 * by all instances and fills the cache, and registration reads the processor's key and name from
 * that field. EnsurePaymentTypeRegisteredAsync treats a filled cache as done. Otherwise it calls
 * CreatePaymentTypeAsync and refreshes the cache by calling SetPaymentProcessor again. If
 * registration fails, it shows an error message and shuts the plugin down.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.OrganizationManagement.Requests;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.Editors;

namespace Resto.Front.Api.FenviLix.Core.Services
{
    /// <summary>
    /// Keeps the bonus payment type for one processor and adds or removes it on orders. The type is
    /// looked up in SetPaymentProcessor and again after a registration, so the other members rely
    /// on SetPaymentProcessor coming first.
    /// </summary>
    public sealed class PaymentService : IPaymentService
    {
        private readonly IPluginContextService _pluginContextService;
        private readonly IPridaRoHttpClient _httpClient;
        /// <summary>
        /// Only the string value of the CrmId passed in is kept, and it goes into each registration
        /// request.
        /// </summary>
        private readonly string _crmId;
        private readonly IPluginLogger _logger;
        /// <summary>
        /// Holds the first active payment type for the processor's key. Each SetPaymentProcessor
        /// call fills or clears it, and the add and remove methods use it as is.
        /// </summary>
        private IPaymentType? _dhPaymentType;

        /// <summary>
        /// Static, so one processor is shared by every PaymentService instance, and a later
        /// SetPaymentProcessor call on any instance replaces it for all of them.
        /// </summary>
        private static IPaymentProcessor? _paymentProcessor;

        public PaymentService(IPluginContextService pluginContextService,
                              IPridaRoHttpClient httpClient,
                              CrmId crmId,
                              IPluginLogger logger)
        {
            _pluginContextService = pluginContextService;
            _httpClient           = httpClient;
            _crmId                = crmId.Value;
            _logger               = logger;
        }

        public async Task<bool> CreatePaymentTypeAsync()
        {
            try
            {
                _logger.LogInformation($"Trying to register[{Constants.PridaRoPaymentTypeName}] in RMS");

                // The null-forgiving read throws if SetPaymentProcessor was never called; that
                // exception lands in the catch below and the method returns false.
                var request = new RegisterPaymentTypeRequest
                {
                    CrmId             = _crmId,
                    PaymentSystemKey  = _paymentProcessor!.PaymentSystemKey,
                    PaymentSystemName = _paymentProcessor.PaymentSystemName
                };

                var response = await _httpClient.RegisterPaymentTypeAsync(request);

                // A response without the created flag counts as failure even though the HTTP call
                // itself returned.
                if (!response.PaymentTypeCreated)
                {
                    _logger.LogError($"Payment type was not created in RMS. Reload BraratroFront or contact with support. ", null);
                    return false;
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.LogError("Payment type was not created in RMS. Reload BraratroFront or contact with support. " +
                                 $"Exception:",
                                 e);
                return false;
            }
        }

        /// <summary>
        /// A cached type counts as registered. After a successful registration the type is looked up
        /// again for the cache.
        /// </summary>
        public async Task<bool> EnsurePaymentTypeRegisteredAsync()
        {
            if (_dhPaymentType != null)
            {
                return true;
            }

            _logger.LogInformation($"Payment type {Constants.PridaRoPaymentTypeName} was not found, try to register.");
            // Calling SetPaymentProcessor again with the same processor repeats the active-type
            // lookup, so the newly registered type can reach the cache.
            if (await CreatePaymentTypeAsync())
            {
                SetPaymentProcessor(_paymentProcessor!);
                return true;
            }

            var errorReason = $"Payment type {Constants.PridaRoPaymentTypeName} was not registered in RMS.";
            _logger.LogError($"Shutting down plugin... {errorReason}", null);

            // The user message is shown before the shutdown. ShowPaymentTypeRegistrationError
            // catches its own errors, so Shutdown still runs if showing the message fails.
            ShowPaymentTypeRegistrationError();

            _pluginContextService.Shutdown(errorReason);
            return false;
        }

        /// <summary>
        /// Null until an active type for the processor's key is found.
        /// </summary>
        public IPaymentType GetPaymentType() =>
            _dhPaymentType!;

        public void SetPaymentProcessor(IPaymentProcessor paymentProcessor)
        {
            _paymentProcessor = paymentProcessor;
            // The list may hold several types, and only the first is kept; an empty list leaves
            // the cache null.
            _dhPaymentType = _pluginContextService.GetActivePaymentTypes(_paymentProcessor.PaymentSystemKey)
                                                  .FirstOrDefault();
        }

        public IPaymentProcessor? GetPaymentProcessor() =>
            _paymentProcessor;

        public bool TryAddDhPaymentTypeInOrder(IOrder order, decimal paymentSum, IOperationService operationService)
        {
            try
            {
                IEditSession session = operationService.CreateEditSession();
                // The cached type is passed with the null-forgiving operator, so an empty cache is
                // not checked here. Any exception from building or submitting the session is
                // logged and turned into false.
                session.AddPaymentItem(paymentSum, null, _dhPaymentType!, order, null);
                // The added payment takes effect only when the session is submitted, here with the
                // default credentials.
                operationService.SubmitChanges(session, operationService.GetDefaultCredentials());
                
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, null);
                return false;
            }
        }

        public bool TryRemoveDhPaymentTypeFromOrder(IOrder order, IOperationService operationService)
        {
            try
            {
                // Interface-typed operands compare by reference, so only a payment holding the
                // same type instance as the cache matches, and only the first match is removed.
                var payment = order.Payments.FirstOrDefault(item => item.Type == _dhPaymentType);
                if (payment is null)
                {
                    // An order with no matching payment counts as success, so a repeated call does
                    // not fail.
                    return true;
                }

                IEditSession session = operationService.CreateEditSession();
                session.DeletePaymentItem(payment, order);
                operationService.SubmitChanges(session, operationService.GetDefaultCredentials());

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex.Message, null);
                return false;
            }
        }

        private void ShowPaymentTypeRegistrationError()
        {
            try
            {
                // Errors from showing the message are logged, not rethrown, so the caller's
                // shutdown path continues.
                _pluginContextService.AddErrorMessage(
                    "Не удалось создать тип оплаты.\r\nТип оплаты \"DH Bonus\" не создан. Обратитесь в поддержку",
                    "Лояльность");
            }
            catch (Exception ex)
            {
                _logger.LogError("Failed to show payment type registration error message. Exception:", ex);
            }
        }
    }
}
