using System;
using System.Collections.Generic;
using System.Xml.Linq;

using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.Enums;
using Resto.Front.Api.FenviLix.Models.PluginModels;

namespace Resto.Front.Api.FenviLix.Core.Services
{
    /// <summary>
    /// Сервис для работы с чеками.
    /// </summary>
    public sealed class ChequeService : IChequeService
    {
        private readonly PrintSettings _printSettings;
        private readonly IStorage _storage;
        private readonly IPluginContextService _pluginContextService;
        private readonly IPluginLogger _logger;
        
        /// <summary>
        /// Возвращает получение текущего типа чека из конфига.
        /// </summary>
        public IReadOnlyCollection<ReceiptType> ReceiptTypes => _printSettings.ReceiptTypes;

        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="printSettings">Настройки печати.</param>
        /// <param name="storage">Хранилище данных.</param>
        /// <param name="pluginContextService">Сервис доступа к контексту плагина.</param>
        /// <param name="logger">Плагинный логгер.</param>
        public ChequeService(
            PrintSettings printSettings,
            IStorage storage,
            IPluginContextService pluginContextService,
            IPluginLogger logger)
        {
            _printSettings = printSettings;
            _storage = storage;
            _pluginContextService = pluginContextService;
            _logger = logger;
        }

        /// <summary>
        /// Метод печати чека для продажи товаров без блюд(на RMS).
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        public CashCheque CashChequePrinting(Guid orderId)
        {
            CashCheque cheque = new CashCheque();
            try
            {
                // The order can be missing; CanSkipPrintOrder handles null, so no exception is
                // raised here for an unknown id.
                var order = _pluginContextService.TryGetOrderById(orderId);

                // A missing or deleted order returns an empty cheque with no additions, not null.
                if (CanSkipPrintOrder(order))
                    return cheque;

                _logger.LogInformation($"Печать заказа [{orderId}].");

                var orderCache = _storage.GetById(orderId);

                // With no cache entry, the guest counts as a non-member and the QR section is
                // printed.
                if (IsPrintRequired(orderCache))
                {
                    // For a cash cheque the QR goes after the cheque body; bill cheques use
                    // AfterFooter instead.
                    cheque.AfterCheque = BuildQrSection(orderId);
                }
            }
            catch (Exception exception)
            {
                // Any failure still returns the cheque built so far, so printing is never blocked
                // by this plugin.
                _logger.LogError($"Ошибка при печати заказа [{orderId}]: {exception.Message}", null);
            }

            return cheque;
        }

        /// <summary>
        /// Метод печати чека для продажи блюд.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        public BillCheque BillChequePrinting(Guid orderId)
        {
            BillCheque cheque = new BillCheque();
            try
            {
                var order = _pluginContextService.TryGetOrderById(orderId);

                if (CanSkipPrintOrder(order))
                    return cheque;

                _logger.LogInformation($"Печать заказа [{orderId}].");

                var orderCache = _storage.GetById(orderId);

                if (IsPrintRequired(orderCache))
                {
                    // The QR section is placed after the footer of a bill cheque.
                    cheque.AfterFooter = BuildQrSection(orderId);
                }
            }
            catch (Exception exception)
            {
                // The exception object is not passed to the logger, so only its message is
                // recorded.
                _logger.LogError($"Ошибка при печати заказа [{orderId}]: {exception.Message}", null);
            }

            return cheque;
        }

        /// <summary>
        /// Строит элемент XML чека с QR-кодом и поясняющим текстом
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <returns>XML элемент вида &lt;center&gt;&lt;qrcode&gt;{QrLink}&lt;/qrcode&gt;{CallToActionText}&lt;/center&gt;</returns>
        private XElement BuildQrSection(Guid orderId)
        {
            // Both values come from print settings, so every receipt shows the same link and text
            // whatever the order.
            var link = _printSettings.QrLink;
            var text = _printSettings.CallToActionText;
           
            // Тег <center> центрирует содержимое, тег <qrcode> печатает QR-код.
            return new XElement("center",
                new XElement("qrcode", link),
                text);
        }

        /// <summary>
        /// Проверяет, требуется ли печать QR кода на чек.
        /// Печать требуется, если у заказа нет информации о госте
        /// или гость не является участником ДХ.
        /// </summary>
        /// <param name="orderCache">Кэш данных заказа DH.</param>
        /// <returns>true если нужно печатать QR код, иначе false.</returns>
        private bool IsPrintRequired(OrderCache orderCache)
        {
            // A null cache or null GuestInfo means printing is required; IsDhMember is read only
            // when GuestInfo exists.
            return orderCache?.GuestInfo == null || !orderCache.GuestInfo.IsDhMember;
        }

        /// <summary>
        /// Проверяется возможность печати заказа. 
        /// </summary>
        /// <param name="order">Заказ для печати.</param>
        /// <returns>true - если заказа нет или он удалён.</returns>
        private bool CanSkipPrintOrder(IOrder order) => order is null || order.Status == OrderStatus.Deleted;
    }
}
