using System;
using System.Linq;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.FenviLix.Core.Helpers;

/// <summary>
/// Вспомогательный класс для вычисления хэша заказа и его элементов.
/// </summary>
public static class OrderHashHelper
{
    /// <summary>
    /// Получить хэш заказа.
    /// Используется для определения необходимости обновления данных заказа.
    /// </summary>
    /// <param name="order">Заказ</param>
    /// <returns>Код хэша</returns>
    public static int GetOrderHash(this IOrder order)
    {
        // System.HashCode is randomly seeded per process, so these values are only comparable
        // within one run and must not be persisted.
        var hash = new HashCode();

        hash.Add(order.FullSum);
        hash.Add(order.Items.Count);
        hash.Add(order.ResultSum);
        hash.Add(order.Status);
        // Only the first customer id counts; a change to any later customer id does not alter the
        // hash.
        hash.Add(order.CustomerIds.FirstOrDefault());
        hash.Add(GetOrderItemsHash(order));

        return hash.ToHashCode();
    }

    /// <summary>
    /// Получить хэш элементов заказа.
    /// </summary>
    /// <param name="order">Заказ</param>
    /// <returns>Код хэша</returns>
    private static int GetOrderItemsHash(IOrder order)
    {
        var hash = new HashCode();

        // Items are sorted by Id so the hash does not depend on the order in which the collection
        // enumerates them.
        foreach (var orderItem in order.Items.OfType<IOrderProductItem>().OrderBy(i => i.Id))
        {
            // Quantities, modifiers and prices of items are not hashed; such changes show up only
            // through the sums and item count above.
            hash.Add(orderItem.Size?.Id);
            hash.Add(orderItem.Product.Id);
        }

        foreach (var orderItem in order.Items.OfType<IOrderCompoundItem>().OrderBy(orderItem => orderItem.Id))
        {
            hash.Add(orderItem.Size?.Id);
            hash.Add(orderItem.PrimaryComponent.Product.Id);
            // A missing secondary component adds null, which is distinct from any product id.
            hash.Add(orderItem.SecondaryComponent?.Product.Id);
        }

        return hash.ToHashCode();
    }
}
