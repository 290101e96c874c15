using System;

namespace Resto.Front.Api.FenviLix.Models.OrderProcessing.Loyalty
{
    /// <summary>
    ///     Купон.
    /// </summary>
    public sealed class Coupon
    {
        /// <summary>
        ///     Идентификатор купона.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        ///     Идентификатор серии купонов.
        /// </summary>
        public Guid SeriesId { get; set; }

        /// <summary>
        ///     Название серии купонов.
        /// </summary>
        public string SeriesName { get; set; } = null!;

        /// <summary>
        ///     Номер купона.
        /// </summary>
        public string Number { get; set; } = null!;

        /// <summary>
        ///     Является ли бесконечным (мультикупон)?
        /// </summary>
        public bool Reusable { get; set; }

        /// <summary>
        ///     Дата и время активации.
        /// </summary>
        public DateTime? WhenActivated { get; set; }
    }
}
