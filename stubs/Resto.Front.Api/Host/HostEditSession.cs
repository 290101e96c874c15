// The stand-in host's edit session: edits are kept in order and applied to the stored orders on SubmitChanges.
// The host's plain stand-in, not a rebuilt host.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Editors;

namespace FrontHostStandIn
{
    public sealed class HostEditSession : IEditSession
    {
        private readonly StandInHost _host;
        private readonly List<Action> _edits = new List<Action>();

        internal HostEditSession(StandInHost host)
        {
            _host = host;
        }

        public void AddOrderProductItem(Guid itemId, decimal amount, IProduct product, IOrder order, IOrderGuestItem guest, IProductSize size)
        {
            Require(product, nameof(product));
            Edit(order, o => o.AddProductItem(product, amount, size, itemId));
        }

        public void DeleteOrderItem(IOrder order, IOrderRootItem item)
        {
            Require(item, nameof(item));
            Edit(order, o =>
            {
                if (o.Items.RemoveAll(i => i.Id == item.Id) == 0)
                {
                    throw new InvalidOperationException($"Item {item.Id} not found in order {o.Id}.");
                }

                foreach (var discount in o.AppliedDiscounts)
                {
                    discount.DiscountSumByOrderItemId.Remove(item.Id);
                }
            });
        }

        // One applied discount per type: a second one of the same type replaces the first.
        public void AddFlexibleSumDiscount(decimal sum, IDiscountType discountType, IOrder order)
        {
            Require(discountType, nameof(discountType));
            Edit(order, o =>
            {
                o.AppliedDiscounts.RemoveAll(d => d.DiscountType.Id == discountType.Id);
                o.AppliedDiscounts.Add(new HostAppliedDiscount(discountType, sum));
            });
        }

        // Sets the per-item sums of the order's discount of this type.
        public void ChangeSelectiveDiscount(IEnumerable<(Guid orderItemId, decimal sum)> itemSums, IOrder order, IDiscountType discountType)
        {
            var sums = itemSums.ToList();
            Edit(order, o => SetItemSums(o, discountType, sums));
        }

        // Spreads the flexible sum of the order's discount of this type over the given items, each up to its cost.
        public void ChangeSelectiveDiscount(IOrder order, IDiscountType discountType, IEnumerable<IOrderProductItem> items,
            IEnumerable<IOrderModifierItem> modifiers, IEnumerable<IOrderCompoundItemComponent> components)
        {
            var parts = (items ?? Enumerable.Empty<IOrderProductItem>()).Select(i => (i.Id, i.Cost))
                .Concat((modifiers ?? Enumerable.Empty<IOrderModifierItem>()).Select(m => (m.Id, m.Cost)))
                .Concat((components ?? Enumerable.Empty<IOrderCompoundItemComponent>()).Select(c => (c.Id, c.Cost)))
                .ToList();
            Edit(order, o =>
            {
                var rest = FindDiscount(o, discountType).Sum;
                var sums = new List<(Guid, decimal)>();
                foreach (var (id, cost) in parts)
                {
                    var share = Math.Min(rest, cost);
                    sums.Add((id, share));
                    rest -= share;
                }

                SetItemSums(o, discountType, sums);
            });
        }

        public void DeleteDiscount(IDiscountItem discount, IOrder order)
        {
            Require(discount, nameof(discount));
            Edit(order, o => o.AppliedDiscounts.Remove(FindDiscount(o, discount.DiscountType)));
        }

        // The payment's Type is the very payment type given.
        public void AddPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IOrder order, object context)
        {
            Require(paymentType, nameof(paymentType));
            Edit(order, o => o.Payments.Add(new HostPaymentItem { Sum = sum, Type = paymentType }));
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order)
        {
            Require(paymentItem, nameof(paymentItem));
            Edit(order, o =>
            {
                if (!o.Payments.Remove(paymentItem))
                {
                    throw new InvalidOperationException($"Payment not found in order {o.Id}.");
                }
            });
        }

        internal void Apply()
        {
            var edits = _edits.ToList();
            _edits.Clear();
            foreach (var edit in edits)
            {
                edit();
            }
        }

        private void Edit(IOrder order, Action<HostOrder> edit)
        {
            Require(order, nameof(order));
            _edits.Add(() => edit(_host.EditableOrder(order)));
        }

        private static void SetItemSums(HostOrder order, IDiscountType discountType, IEnumerable<(Guid, decimal)> sums)
        {
            var discount = FindDiscount(order, discountType);
            discount.DiscountSumByOrderItemId.Clear();
            foreach (var (id, sum) in sums)
            {
                if (order.FindPart(id) == null)
                {
                    throw new InvalidOperationException($"Item {id} not found in order {order.Id}.");
                }

                discount.DiscountSumByOrderItemId[id] = sum;
            }
        }

        private static HostAppliedDiscount FindDiscount(HostOrder order, IDiscountType discountType) =>
            order.AppliedDiscounts.FirstOrDefault(d => d.DiscountType.Id == discountType?.Id)
                ?? throw new InvalidOperationException($"No discount of type {discountType?.Id} in order {order.Id}.");

        private static void Require(object value, string name)
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
