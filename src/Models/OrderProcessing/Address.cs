namespace Resto.Front.Api.FenviLix.Models.OrderProcessing
{
    /// <summary>
    /// Адрес доставки заказа
    /// </summary>
    public sealed class Address
    {
        /// <summary>
        /// Наименование улицы
        /// </summary>
        public string StreetName { get; set; }
        
        /// <summary>
        /// Наименование города
        /// </summary>
        public string CityName { get; set; }
        
        /// <summary>
        /// Наименование района
        /// </summary>
        public string RegionName { get; set; }
    }
}
