using Resto.Front.Api.FenviLix.Models.Enums;

namespace Resto.Front.Api.FenviLix.Models.PluginModels
{
    /// <summary>
    /// Result of the phone search window. SelectedGuest is meaningful only for the action that
    /// picks a guest.
    /// </summary>
    public sealed class PhoneSearchScreenResult
    {
        /// <summary>
        /// Выбранный пользователем гость
        /// </summary>
        public GuestInfo SelectedGuest { get; set; }

        /// <summary>
        /// Действие, которое выполнил пользователь на окне поиска
        /// </summary>
        public PhoneSearchResultAction ActionResult { get; set; }
    }
}
