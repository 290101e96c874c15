using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.FenviLix.Models.PluginModels;
/// <summary>
/// Host menu products by id, read-only after construction.
/// </summary>
public sealed class MenuInfo
{
    public IReadOnlyDictionary<Guid, IProduct> Value { get; }

    public MenuInfo(IReadOnlyDictionary<Guid, IProduct> products)
    {
        Value = products;
    }
}
