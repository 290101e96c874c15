/*
 * Serves the waiter-software requests for one order: adding a guest, removing the guest, reading
 * loyalty data and reading the bonus payment limit. Every handler first asks _engine whether the
 * order already has a guest, and the answer picks the branch. Check-in and removal return null on
 * success and a response with a WaiterMessage on a handled failure. The loyalty handler returns
 * null when there is nothing to report. The controller turns a null result into 204 No Content and
 * any other result into 200 with a body.
 */
using Resto.Front.Api.FenviLix.Core.Contracts;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using Resto.Front.Api.FenviLix.Extensions;
using Resto.Front.Api.FenviLix.Infrastructure.Logging;
using Resto.Front.Api.FenviLix.Models.BraratroWaiter.Requests;
using Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses;
using System;
using System.Linq;
using System.Threading.Tasks;
using Resto.Front.Api.Exceptions;
using ClientWallet = Resto.Front.Api.FenviLix.Models.BraratroWaiter.ClientWallet;


namespace Resto.Front.Api.FenviLix.HostedService
{
    /// <summary>
    /// Обработчик интеграции с ПО Waiter.
    /// </summary>
    public sealed class BraratroWaiterIntergationHandler
    {
        /// <summary>
        /// Shared by all handlers: _engine holds the guest and order state that the OrderHasGuest
        /// checks read.
        /// </summary>
        private readonly IPridaRoService _engine;
        private readonly IPluginLogger _logger;
        private readonly IPluginContextService _pluginContextService;

        /// <summary>
        /// Инициализировать новый экземпляр <see cref="BraratroWaiterIntergationHandler"/>.
        /// </summary>
        /// <param name="engine">Сервис работы с PridaRo.</param>
        /// <param name="logger">Сервис логирования.</param>
        /// <param name="pluginContextService">Сервис контекста.</param>
        public BraratroWaiterIntergationHandler
        (
            IPridaRoService engine,
            IPluginLogger logger, 
            IPluginContextService pluginContextService
        )
        { 
            this._engine = engine;
            this._logger = logger;
            this._pluginContextService = pluginContextService;
        }


        /// <summary>
        /// Обработчик запроса на добавление гостя в заказ.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="request">Запрос на добавление гостя в заказ.</param>
        /// <returns>Результат выполнения операции.</returns>
        public async Task<CheckinResponse> HandleWaiterCheckIn(Guid orderId, CheckinRequest request)
        {
            this._logger.LogInformation($"Начало обработки [{nameof(CheckinRequest)}] запроса для заказа: [{orderId}]");

            // Taken before the guest check, so it is fetched even when the request is then
            // rejected.
            var operationService = this._pluginContextService.GetOperationService();

            // Rejects a second check-in, so an order never gets its guest replaced through this
            // path.
            if (this._engine.OrderHasGuest(orderId))
            {
                this._logger.LogError($"Гость уже добавлен в заказ: [{orderId}]");

                return new CheckinResponse()
                {
                    WaiterMessage = MessageConstants.GuestIsAlreadyExistsInOrderMessage
                };
            }

            // Dereferences request without a null check, so a missing body raises an exception
            // instead of returning a message.
            var guest = await this._engine.FindGuestByCodeAsync(request.Value);

            if (guest == null)
            {
                this._logger.LogError("Не удалось найти гостя.");

                return new CheckinResponse()
                {
                    WaiterMessage = MessageConstants.GuestNotFoundMessage
                };
            }

            // A false result from the upsert is reported to the waiter as a message; exceptions
            // from the upsert are not caught here.
            if (!await this._engine.UpsertOrderWithGuestAsync(orderId, guest, operationService))
            {
                this._logger.LogError($"Не удалось добавить гостя в заказ: [{orderId}]");

                return new CheckinResponse()
                {
                    WaiterMessage = MessageConstants.AddGuestToOrderExceptionMessage
                };
            }

            // Null means success, which the controller sends as 204 No Content.
            return null;
        }

        /// <summary>
        /// Обработчик запроса на удаление гостя из заказа.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        public async Task<UncheckinResponse> HandleWaiterRemoveGuestAsync(Guid orderId, UncheckinRequest request)
        {
            this._logger.LogInformation($"Начало обработки [{nameof(UncheckinRequest)}] запроса для заказа: [{orderId}]");

            // Removing from an order with no guest gives a message rather than an error status.
            if (!this._engine.OrderHasGuest(orderId))
            {
                return new UncheckinResponse()
                {
                    WaiterMessage = MessageConstants.NoGuestInOrderExceptionMessage
                };
            }

            var operationService = this._pluginContextService.GetOperationService();
            var order = this._pluginContextService.TryGetOrderById(orderId);

            // Only EntityAlreadyInUseException becomes a message; any other exception reaches the
            // controller.
            try
            {
                if (!await this._engine.RemoveGuestWithRewardsAsync(order, operationService))
                {
                    this._logger.LogError($"Не удалось удалить гостя из заказа: {orderId}");

                    return new UncheckinResponse() { WaiterMessage = MessageConstants.RemoveGuestFromOrderExceptionMessage };
                }
            }
            catch (EntityAlreadyInUseException)
            {
                return new UncheckinResponse() { WaiterMessage = MessageConstants.OrderInUseExceptionMessage };
            }

            return null;
        }

        /// <summary>
        /// Обработчик получения информации о бонусах для заказа.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <returns>Информация о лояльности.</returns>
        public async Task<LoyaltyResponse> HandleGetGuestLoyaltyAsync(Guid orderId)
        {
            // No guest or no balance gives null, which the controller sends as 204.
            if (!this._engine.OrderHasGuest(orderId))
            {
                return null;
            }

            var bonusBalanceRes = await this._engine.GetGuestAvailableBonusesByOrderIdAsync(orderId);

            if (bonusBalanceRes == null)
            {
                return null;
            }

            // Flattens every reward of every marketing reward into product numbers and removes
            // duplicates. For example, two rewards for product "A" and one for "B" give ["A","B"].
            var productSkus = this._engine.GetGuestRewards(orderId)
                .SelectMany(marketingReward => marketingReward.Rewards
                .Select(reward => reward.Product.Number))
                .Distinct()
                .ToList();
            System.Collections.Generic.List<ClientWallet> wallets = null;

            // A wallet is built only when at least one campaign applies, and it takes the first
            // campaign's Id. With no campaigns, UserWallets stays null while Suggestions is an
            // empty list.
            if (bonusBalanceRes.ApplicableMarketingCampaignInfos.IsNullOrEmpty() == false)
            {
                var wallet = new ClientWallet()
                {
                    Balance = bonusBalanceRes.CurrentBalance,
                    Id = bonusBalanceRes.ApplicableMarketingCampaignInfos.FirstOrDefault().Id,
                    Name = MessageConstants.WalletName
                };
                wallets = [wallet];
            }

            return new LoyaltyResponse
            {
                Suggestions = [],
                ProductSKUs = productSkus,
                UserWallets = wallets
            };
        }

        /// <summary>
        /// Обработчик получения информации о лимитах оплаты.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <returns>Ограничения платежей.</returns>
        public async Task<PaymentLimitsResponse> HandleGetPaymentLimitsAsync(Guid orderId)
        {
            this._logger.LogInformation($"Начало обработки метода [{nameof(HandleGetPaymentLimitsAsync)}] для заказа: [{orderId}]");

            // Starts at 0, so an order without a guest, or a balance with no MaxSpentSum, reports
            // a bonus limit of 0. A response is returned in every case.
            decimal bonusSum = default;

            if (this._engine.OrderHasGuest(orderId))
            {
                var bonusBalanceRes = await this._engine.GetGuestBonusBalanceAsync(orderId);
                bonusSum = bonusBalanceRes.MaxSpentSum ?? bonusSum;
            }

            return new PaymentLimitsResponse()
            {
                BonusSum = bonusSum
            };
        }
    }
}
