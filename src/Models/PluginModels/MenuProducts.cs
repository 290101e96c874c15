/*
 * Wraps a read-only product list in its own type, storing the list as given without copying it.
 */
using Resto.Front.Api.Data.Assortment;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.PluginModels;
public sealed class MenuProducts
{
    public IReadOnlyList<IProduct> Value { get; }

    public MenuProducts(IReadOnlyList<IProduct> products)
    {
        Value = products;
    }
}
