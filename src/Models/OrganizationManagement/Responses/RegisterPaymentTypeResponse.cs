/*
 * Response with one flag: whether the payment type was created.
 */
namespace Resto.Front.Api.FenviLix.Models.OrganizationManagement.Responses
{
    public sealed class RegisterPaymentTypeResponse
    {
        public bool PaymentTypeCreated { get; set; }
    }
}
