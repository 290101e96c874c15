namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests
{
    /// <summary>
    /// Закрытие заказа
    /// </summary>
    public sealed class CloseOrderRequest
    {
        /// <summary>
        /// Закрываемый заказ
        /// </summary>
        public Order Order { get; set; }
        
        /// <summary>
        /// Доставка заказа
        /// </summary>
        public OrderProcessing.Delivery Delivery { get; set; }

        /// <summary>
        /// Идентификатор СРМ пользователя в ДХ
        /// </summary>
        public string CrmId { get; set; }
    }
}
