namespace Resto.Front.Api.FenviLix.Models.OrganizationManagement.Requests
{
    /// <summary>
    /// Запрос на обновление типа оплаты в организации Braratro
    /// </summary>
    public sealed class RegisterPaymentTypeRequest
    {
        /// <summary>
        /// Payment type to register, identified by system key and name for the given CRM id.
        /// </summary>
        public string CrmId { get; set; }
        public string PaymentSystemKey { get; set; }
        public string PaymentSystemName { get; set; }
    }
}
