using System.Threading.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;

namespace Resto.Front.Api.FenviLix.Core.Services.Contracts;

/// <summary>
/// Payment handling service
/// </summary>
public interface IPaymentService
{
    /// <summary>
    /// Get payment type
    /// </summary>
    /// <returns></returns>
    IPaymentType GetPaymentType();

    /// <summary>
    /// Create payment type
    /// </summary>
    /// <returns>Payment type registration result</returns>
    Task<bool> CreatePaymentTypeAsync();

    /// <summary>
    /// Ensure that the payment type has been registered by the plugin
    /// </summary>
    /// <returns></returns>
    Task<bool> EnsurePaymentTypeRegisteredAsync();

    /// <summary>
    /// Get the current payment processor
    /// </summary>
    /// <returns>Payment processor</returns>
    IPaymentProcessor? GetPaymentProcessor();

    /// <summary>
    /// Set payment processor
    /// </summary>
    /// <param name="processor">PaymentProcessor</param>
    void SetPaymentProcessor(IPaymentProcessor processor);
    
    /// <summary>
    /// Add payment of type DHBonus to order if required 
    /// </summary>
    /// <param name="order">Front.Api order</param>
    /// <param name="paymentSum">Payment amount</param>
    /// <param name="operationService">Service for performing actions on the order in Front.Api</param>
    /// <returns>Successful adding of payment type</returns>
    bool TryAddDhPaymentTypeInOrder(IOrder order, decimal paymentSum, IOperationService operationService);

    /// <summary>
    /// Deletes DhBonus payment from order if present
    /// </summary>
    /// <param name="order"></param>
    /// <param name="operationService"></param>
    /// <returns></returns>
    bool TryRemoveDhPaymentTypeFromOrder(IOrder order, IOperationService operationService);
}
