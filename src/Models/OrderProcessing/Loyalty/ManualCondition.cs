using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    /// Condition the cashier switches on by hand to trigger a campaign.
    /// </summary>
    public sealed class ManualCondition
    {
        /// <example>d4701105-ee20-41ba-9cc6-06ed30304d2a</example>
        public Guid Id { get; set; }

        /// <example>Ручное условие 1</example>
        public string Name { get; set; } = null!;

        /// <example>true</example>
        public bool IsActivated { get; set; }

        /// <summary>
        ///     Флаг, показывающий наличие динамической скидки в результате срабатывания ручного условия
        /// </summary>
        public bool IsDynamicDiscount { get; set; }
    }
}
