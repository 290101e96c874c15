/*
 * Product data attached to a reward. It mixes the plugin's ProductSize and ProductCategory with
 * Resto.Front.Api types for course and product type.
 */
using System;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    public sealed class RewardProductInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public decimal Price { get; set; }
        public OrderItemCourse DefaultCourse { get; set; }
        /// <summary>
        /// A null size leaves PluginRewardInfo.DisplayName as the reward name plus a trailing
        /// space.
        /// </summary>
        public ProductSize ProductSize { get; set; }
        public ProductType Type { get; set; }
        public ProductCategory Category { get; set; }
        public bool IsActive { get; set; }
        public int MenuIndex { get; set; }
        public string Number { get; set; }
        public string MeasuringUnitName { get; set; }
    }
}
