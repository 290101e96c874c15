namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Requests.Delivery
{
    /// <summary>
    /// Данные для создания заказа доставки.
    /// </summary>
    public sealed class CreateDeliveryOrderRequest
    {
        /// <summary>
        /// Описание заказа.
        /// </summary>
        public Order Order { get; set; }
        
        /// <summary>
        /// Описание доставки, если задано.
        /// </summary>
        public OrderProcessing.Delivery Delivery { get; set; }
        
        /// <summary>
        /// Идентификатор сущности СРМ (сотрудника или гостя) в DH.
        /// </summary>
        public string CrmId { get; set; }

        /// <summary>
        /// Номер телефона гостя (с префиксом страны) или Идентификатор из соц. сети, в зависимости от типа пользователя.
        /// </summary>
        public string GuestPhoneNumber { get; set; }

        /// <summary>
        /// Сумма бонусов, которая будет заморожена со счета гостя перед созданием заказа доставки. Только при создании
        /// заказа в feature toggle "new delivery model". Если этот параметр не передан, плагин считает, что это заказ из
        /// старой модели, и бонусы, если надо, будет холдировать через endpoint /calculate.
        /// </summary>
        public decimal? HoldBonuses { get; set; }
    }
}
