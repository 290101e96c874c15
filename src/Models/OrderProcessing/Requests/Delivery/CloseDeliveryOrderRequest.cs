namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.Delivery
{
    /// <summary>
    /// Свойства закрываемого заказа доставки.
    /// </summary>
    public sealed class CloseDeliveryOrderRequest
    {
        /// <summary>
        /// Закрываемый заказ.
        /// </summary>
        public Order Order { get; set; }
        
        /// <summary>
        /// Доставка заказа.
        /// </summary>
        public OrderProcessing.Delivery Delivery { get; set; }

        /// <summary>
        /// Идентификатор сущности СРМ (сотрудника или гостя) в DH.
        /// </summary>
        public string CrmId { get; set; }
    }
}
