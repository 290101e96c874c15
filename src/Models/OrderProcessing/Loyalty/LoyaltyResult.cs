using System;
using System.Collections.Generic;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    ///     Результат обработки данных программы лояльности.
    /// </summary>
    public sealed class LoyaltyResult
    {
        /// <summary>
        ///     Результаты от всех сработавших акций.
        /// </summary>
        public IReadOnlyCollection<MarketingCampaignResult> ProgramResults { get; set; } = null!;

        /// <summary>
        ///     Категории комбо товаров
        /// </summary>
        public IReadOnlyCollection<ComboCategory> ComboCategories { get; set; } = Array.Empty<ComboCategory>();

        /// <summary>
        ///     Активированный в блоке взаимодействия с POS платформой купон.
        /// </summary>
        /// <value>
        ///     Поле может быть пустым, если на момент вызова метода обработки купон не был активирован.
        /// </value>
        public Coupon? ActivatedCoupon { get; set; }
    }
}
