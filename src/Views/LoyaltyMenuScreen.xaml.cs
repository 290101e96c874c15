using System.Windows;
using Resto.Front.Api.FenviLix.Models.PluginModels.Settings.ScreenSettings;
using Resto.Front.Api.FenviLix.Models.Enums;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// Логика взаимодействия для LoyaltyMenuScreen.xaml
    /// </summary>
    public partial class LoyaltyMenuScreen : Window
    {
        #region Property
        private bool isTopmost = true;

        /// <summary>
        /// Определите, является ли Topmost true
        /// </summary>
        public bool IsTopmost
        {
            get => isTopmost;
            set => isTopmost = value;
        }

        /// <summary>
        /// Возвращенное действие для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        public ActionResult ActionResult { get; private set; }
        /// <summary>
        /// Есть ли гость в заказе
        /// </summary>
		public bool IsGuestAdded { get; private set; }
        /// <summary>
        /// Возвращенное RewardsCount для <see cref="LoyaltyMenuScreen" />
        /// </summary>

        public int RewardsCount { get; private set; }
        /// <summary>
        /// Есть ли вознаграждения для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        public bool HasRewards { get; private set; }

        /// <summary>
        /// Определите, видна ли кнопка "Добавить гостя"
        /// </summary>
        public bool IsAddGuestButtonVisible { get; private set; }
        /// <summary>
        /// Определите, видна ли кнопка Удалить гостя
        /// </summary>
		public bool IsDeleteGuestButtonVisible { get; private set; }
        /// <summary>
        /// Установите видимость кнопки вознаграждения
        /// </summary>
        public bool IsRewardButtonVisible { get; private set; }

        /// <summary>
        /// Возвращает текст для кнопки поиска гостя по номеру телефона
        /// </summary>
        public string PhoneNumberButtonText { get; private set; }
        #endregion

        /// <summary>
        ///  <see cref="LoyaltyMenuScreen" />
        /// </summary>
        /// <param name="loyaltyScreenSettings">LoyaltyScreenSettings</param>
        public LoyaltyMenuScreen(LoyaltyScreenSettings loyaltyScreenSettings)
        {
            // Values are copied from the settings before InitializeComponent. There is no change
            // notification, so they are fixed for the life of the window.
            this.DataContext = this;
            // This mirrors IsOrderHasGuest from the settings.
            IsGuestAdded = loyaltyScreenSettings.IsOrderHasGuest;
            RewardsCount = loyaltyScreenSettings.RewardsCount;
            IsAddGuestButtonVisible = loyaltyScreenSettings.IsAddGuestButtonVisible;
            IsDeleteGuestButtonVisible = loyaltyScreenSettings.IsDeleteGuestButtonVisible;
            IsRewardButtonVisible = loyaltyScreenSettings.IsRewardButtonVisible;
            // True only when the count is above zero. For example, 3 gives true, while 0 or a
            // negative count gives false.
            HasRewards = RewardsCount > 0;
            // Only the label changes here. Both wordings lead to the same
            // SearchGuestByPhone4LastDigits result, so the caller decides whether to search or to
            // add.
            PhoneNumberButtonText = loyaltyScreenSettings.CanAddGuestByPhoneNumber ? "Добавить гостя по номеру телефона" : "Поиск гостя по номеру телефона";
            InitializeComponent();
        }

        /// <summary>
        ///  Add_Guest_Button_Click Event handler для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        private void Add_Guest_Button_Click(object sender, RoutedEventArgs e)
        {
            ActionResult = ActionResult.AddGuest;
            Close();
        }

        /// <summary>
        ///  Cancel_Button_Click Event handler для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            ActionResult = ActionResult.Cancel;
            Close();
        }
        /// <summary>
        /// Search_Guest_By_Phone_Button_Click Event handler для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        private void Search_Guest_By_Phone_Button_Click(object sender, RoutedEventArgs e)
        {
            // Each handler sets ActionResult before Close so the caller can read the choice after
            // ShowDialog returns.
            ActionResult = ActionResult.SearchGuestByPhone4LastDigits;
            Close();
        }
        /// <summary>
        ///  Add_Rewards_Button_Click Event handler для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        private void Add_Rewards_Button_Click(object sender, RoutedEventArgs e)
        {
            ActionResult = ActionResult.AddRewards;
            Close();
        }

        /// <summary>
        ///  Обработчик события Remove_Guest_Button_Click для <see cref="LoyaltyMenuScreen" />
        /// </summary>
        private void Remove_Guest_Button_Click(object sender, RoutedEventArgs e)
        {
            ActionResult = ActionResult.DeleteGuest;
            Close();
        }
    }
}
