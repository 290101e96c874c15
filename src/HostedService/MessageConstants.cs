namespace Resto.Front.Api.FenviLix.HostedService
{
    /// <summary>
    /// Holds Russian user-facing texts for guest and order errors, plus the bonus wallet name, as
    /// compile-time constants.
    /// </summary>
    public static class MessageConstants
    {
        public const string GuestNotFoundMessage = "Не удалось найти гостя";

        public const string GuestIsAlreadyExistsInOrderMessage = "В заказе уже существует гость";

        public const string AddGuestToOrderExceptionMessage = "Не удалось добавить гостя в заказ";

        public const string RemoveGuestFromOrderExceptionMessage = "Не удалось удалить гостя из заказа";

        public const string NoGuestInOrderExceptionMessage = "В заказе нет гостя для удаления";

        /// <summary>
        /// The display name of the bonus balance.
        /// </summary>
        public const string WalletName = "Бонусный баланс";

        /// <summary>
        /// Tells the cashier that the order is currently being edited at the till and asks them to
        /// retry.
        /// </summary>
        public const string OrderInUseExceptionMessage = "В текущий момент заказ редактируется на кассе. Попробуйте повторить.";
    }
}
