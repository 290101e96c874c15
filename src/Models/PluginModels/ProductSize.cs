/*
 * Product size record; PluginRewardInfo.DisplayName appends its Name after the reward name.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    public sealed class ProductSize
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string KitchenName { get; set; }
        public int MenuIndex { get; set; }
    }
}
