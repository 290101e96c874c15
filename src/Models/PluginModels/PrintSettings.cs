/*
 * Print configuration made of the receipt types to print plus optional call-to-action text and a
 * QR link. It is built through the public constructor or taken from Empty.
 */
using System;
using System.Collections.Generic;
using Resto.Front.Api.FenviLix.Models.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    public sealed class PrintSettings
    {
        public static readonly PrintSettings Empty = new PrintSettings
        {
            ReceiptTypes = Array.Empty<ReceiptType>(),
            CallToActionText = null,
            QrLink = null
        };

        /// <summary>
        /// The parameterless constructor is private, so outside code must pass all three values;
        /// only Empty's initializer uses it.
        /// </summary>
        private PrintSettings() { }

        public PrintSettings(
            IReadOnlyCollection<ReceiptType> receiptTypes,
            string callToActionText,
            string qrLink)
        {
            ReceiptTypes = receiptTypes;
            CallToActionText = callToActionText;
            QrLink = qrLink;
        }

        public IReadOnlyCollection<ReceiptType> ReceiptTypes { get; set; }

        public string CallToActionText { get; set; }

        public string QrLink { get; set; }
    }
}
