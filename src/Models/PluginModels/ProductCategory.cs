/*
 * Product category reduced to its identifier and display name.
 */
using System;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    public sealed class ProductCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
