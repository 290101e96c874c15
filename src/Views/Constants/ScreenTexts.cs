/*
 * Holds the Russian texts shown on the loyalty screens: headers, button captions, prompts for
 * adding a guest by code, phone, SMS or VK code, and error and success messages.
 */
namespace Resto.Front.Api.FenviLix.Views.Constants
{
    public static class ScreenTexts
    {
        public const string ScreenHeader = "Лояльность";

        public const string ErrorMessageHeader = "Ошибка";

        /// <summary>
        /// The header for sending a code through VK ID.
        /// </summary>
        public const string SendVkHeader = "VK ID Отправка кода";

        public const string CloseButtonText = "Закрыть";

        public const string AddGuestByCodeText = "Ввести код";

        public const string SearchGuestByPhoneText = "Поиск гостя по номеру телефона";

        public const string AddGuestByPhoneText = "Добавить гостя по номеру телефона";

        public const string AddGuestBySmsCodeText = "Для добавления гостя в заказ введите код из СМС";

        /// <summary>
        /// Says that loyalty can be used only on the group's main terminal.
        /// </summary>
        public const string DeliveryOrderLoyaltyDeniedMessage = "Использование лояльности доступно только на главном терминале группы";

        public const string AddGuestByVkCodeText = "Для добавления гостя в заказ введите код из ВК";

        public const string OkButtonText = "OK";

        public const string CancelButtonText = "Отмена";

        /// <summary>
        /// Points the cashier to the «PridaRo» button for adding a registered loyalty member.
        /// </summary>
        public const string AddGuestReminderText = "Добавьте зарегистрированного участника программы лояльности через кнопку «PridaRo»";

        public const string RemoveGuestFromOrderText = "Вы действительно хотите удалить гостя из заказа?";

        public const string AddGuestToOrderText = "Добавить гостя в заказ";

        /// <summary>
        /// Prompts the cashier to scan or type the code from the guest's personal account.
        /// </summary>
        public const string ScanGuestCodeText = "Отсканируйте или введите вручную код из личного кабинета гостя";

        public const string EnterGuestCodeText = "Введите номер с карты гостя";

        /// <summary>
        /// Asks the user to retry later after a request has timed out.
        /// </summary>
        public const string TimeoutExceptionMessage = "Превышен лимит ожидания запроса. Повторите попытку позже";

        public const string SendVkCodeExceptionMessage = "При отправке кода в ВК возникла ошибка";

        public const string SendSmsCodeExceptionMessage = "При отправке СМС кода возникла ошибка";

        public const string SendVkMessage = "Код отправлен гостю";

        public const string GuestNotFoundMessage = "Гость не найден, повторите попытку";

        public const string GuestWasAddedMessage = "Гость был добавлен в заказ";

        public const string GuestWasNotAddedExceptionMessage = "Не удалось добавить гостя в заказ, повторите попытку";

        /// <summary>
        /// Reports that bonuses have already been added to the order.
        /// </summary>
        public const string BonusesAlreadyAddedMessage = "Бонусы уже добавлены в заказ";

        public const string FailedToGetCodeMessage = "Не удалось получить код, повторите попытку";

        public const string FailedToRemoveGuestFromOrderMessage = "Не удалось удалить гостя";

        public const string WarningMessage = "Предупреждение";

        /// <summary>
        /// States that the bonus balance cannot be edited for delivery orders.
        /// </summary>
        public const string BonusBalanceEditingDeniedMessage = "Недоступно редактирование бонусного баланса для заказов доставки";

        /// <summary>
        /// The success text shown after rewards have been applied to the order.
        /// </summary>
        public const string OrderRewardsWasHandledMessage = "Подарки были успешно применены к заказу";
 
        public const string EditGuestCommentHeader = "Редактирование комментария";

        public const string AddRewardsError = "При добавлении подарков возникла ошибка";

        /// <summary>
        /// Reports that the guest has not consented to personal data processing.
        /// </summary>
        public const string PersonalDataConsentMissingMessage = "Гость не дал согласие на обработку персональных данных";

        public const string CannotAddGuestToOrderMessage = "Невозможно добавить гостя в заказ";

        /// <summary>
        /// Ends with a colon and carries no error text of its own.
        /// </summary>
        public const string LoyaltyButtonHandlerErrorMessage = "При обработке лояльности возникла следующая ошибка:";

        /// <summary>
        /// Contains \r\n, so it shows as two lines. The second line names the DH Bonus payment type
        /// and refers the user to support.
        /// </summary>
        public const string PaymentTypeRegistrationErrorMessage = "Не удалось создать тип оплаты.\r\nТип оплаты \"DH Bonus\" не создан. Обратитесь в поддержку";
    }
}
