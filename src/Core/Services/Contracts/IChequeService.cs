using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.FenviLix.Models.Enums;

namespace Resto.Front.Api.FenviLix.Core.Services.Contracts;

/// <summary>
/// Service for generating receipts
/// </summary>
public interface IChequeService
{
    #region Properties

    /// <summary>
    /// Supported receipt types
    /// </summary>
    IReadOnlyCollection<ReceiptType> ReceiptTypes { get; }

    #endregion

    #region Public methods

    /// <summary>
     /// Printing a Cash Receipt
     /// </summary>
     /// <param name="orderId">Front.Api order id</param>
     /// <returns></returns>
    CashCheque CashChequePrinting(Guid orderId);

    /// <summary>
    /// Printing a Bill Receipt
    /// </summary>
    /// <param name="orderId">Front.Api order id</param>
    /// <returns></returns>
    BillCheque BillChequePrinting(Guid orderId);

    #endregion
}
