using Resto.Front.Api.FenviLix.Models.BraratroWaiter.Requests;
using Resto.Front.Api.FenviLix.Models.BraratroWaiter.Responses;
using System;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Resto.Front.Api.FenviLix.HostedService.Controllers
{
    /// <summary>
    /// Контроллер для перехвата событий из плагина интеграции c ПО "Официант".
    /// </summary>
    [RoutePrefix("orders")]
    public sealed class BraratroWaiterController : ApiController
    {
        private readonly BraratroWaiterIntergationHandler _handler;

        /// <summary>
        /// Инициализировать новый экземпляр <see cref="BraratroWaiterController"/>.
        /// </summary>
        /// <param name="handler">Обработчик интеграции с ПО Waiter.</param>
        public BraratroWaiterController(BraratroWaiterIntergationHandler handler)
            => this._handler = handler;

        /// <summary>
        /// Метод обработки события "Добавление гостя в заказ".
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="request">Запрос на добавление гостя в заказ.</param>
        /// <returns>Ответ плагина.</returns>
        [HttpPost]
        [Route("{orderId:guid}/checkin")]
        public async Task<IHttpActionResult> CheckInGuest(Guid orderId, [FromBody] CheckinRequest request)
        {
            var result = await this._handler.HandleWaiterCheckIn(orderId, request);            

            // A null handler result means success with no body; any other result returns 200 with
            // a message for the waiter.
            return result == null ? this.StatusCode(HttpStatusCode.NoContent) : this.Ok(result);
        }

        /// <summary>
        /// Метод обработки события "Удаление гостя из заказа".
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <param name="request">Запрос на удаление гостя.</param>
        /// <returns>Ответ плагина.</returns>
        [HttpDelete]
        [Route("{orderId:guid}/checkin")]
        public async Task<IHttpActionResult> RemoveGuest(Guid orderId, [FromBody] UncheckinRequest request)
        {
            var result =
                await this._handler.HandleWaiterRemoveGuestAsync(orderId, request);


            return result == null ? this.StatusCode(HttpStatusCode.NoContent) : this.Ok(result);
        }

        /// <summary>
        /// Метод обработки события получения информации о бонусах для заказа.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <returns>Ответ плагина.</returns>
        [HttpGet]
        [Route("{orderId:guid}/loyalty")]
        public async Task<IHttpActionResult> GetGuestLoyalty(Guid orderId)
        {
            var result = await this._handler.HandleGetGuestLoyaltyAsync(orderId);

            return result == null ?
                this.StatusCode(HttpStatusCode.NoContent) : this.Ok(result);
        }


        /// <summary>
        /// Метод обработки события получения информации о лимитах оплаты для заказа.
        /// </summary>
        /// <param name="orderId">Идентификатор заказа.</param>
        /// <returns>Ответ плагина.</returns>
        [HttpGet]
        [Route("{orderId:guid}/paymentLimits")]
        public async Task<IHttpActionResult> GetPaymentsLimit(Guid orderId)
        {
            var result = await this._handler.HandleGetPaymentLimitsAsync(orderId);

            // This always returns 200, because the handler never returns null.
            return this.Ok(result);
        }
    }
}
