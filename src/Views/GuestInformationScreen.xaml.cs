/*
 * Shows a guest's profile, bonus balance, rank percentages and consent flags, and lets the user
 * edit the comment or ask to add the guest. The constructor copies GuestInfo into notifying string
 * properties before InitializeComponent, so the bindings start with those values. Editing the
 * comment hides the other windows through WindowManager and opens an on-screen keyboard through
 * IViewManager. If that call throws, it retries with a view manager taken from
 * IPluginContextService, then restores the windows. The caller reads AddGuest and GuestComment
 * after the window closes.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using Resto.Front.Api.FenviLix.Properties;
using Resto.Front.Api.UI;
using System.ComponentModel;
using Resto.Front.Api.FenviLix.Views.ViewManagers;
using Resto.Front.Api.FenviLix.Core.Services.Contracts;
using System;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// Логика взаимодействия для GuestInformationScreen.xaml
    /// </summary>
    public partial class GuestInformationScreen : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Tried first for the keyboard. _pluginContextService is used only to get a replacement
        /// when this call throws.
        /// </summary>
        private readonly IViewManager _viewManager;
        /// <summary>
        /// Used only to hide the windows before the keyboard opens and to restore them afterwards.
        /// </summary>
        private readonly WindowManager _windowManager;
        private readonly IPluginContextService _pluginContextService;

        #region Property
        /// <summary>
        /// Defaults to true. Setting it raises no PropertyChanged, so later changes are not
        /// announced to bindings.
        /// </summary>
        private bool isTopmost = true;
        public bool IsTopmost { get => isTopmost; set => isTopmost = value; }
        
        /// <summary>
        ///  true, если гость согласен на обработку персональных данных
        /// </summary>
        public bool IsPersonalDataProcessingAccepted { get; private set; }
        /// <summary>
        ///  true, если гость согласен на получение рекламных рассылок
        /// </summary>
        public bool IsMarketingCommunicationsAccepted { get; private set; }
        /// <summary>
        /// Можно ли добавить гостя
        /// </summary>
        public bool CanAddGuest { get; private set; }
        /// <summary>
        ///  true, если была нажата кнопка добавления гостя
        /// </summary>
        public bool AddGuest { get; private set; }
        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the setter's property name. When nothing is subscribed,
        /// nothing is raised.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
        #region CurrentBalance
        private string _currentBalance;
        public string CurrentBalance
        {
            get { return _currentBalance; }
            set
            {
                _currentBalance = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region RankCashbackPercentage
        private string _rankCashbackPercentage = null;

        public string RankCashbackPercentage
        {
            get { return _rankCashbackPercentage; }
            set
            {
                _rankCashbackPercentage = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region RankWriteOffPercentage
        private string _rankWriteOffPercentage = null;
        public string RankWriteOffPercentage
        {
            get { return _rankWriteOffPercentage; }
            set
            {
                _rankWriteOffPercentage = value;
                OnPropertyChanged();
            }
        }
        #endregion

        #region GuestFirstName
        private string _guestFirstName;
        public string GuestFirstName
        {
            get { return _guestFirstName; }
            set
            {
                _guestFirstName = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region GuestSecondName
        private string _guestSecondName;
        public string GuestSecondName
        {
            get { return _guestSecondName; }
            set
            {
                _guestSecondName = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region GuestMiddleName
        private string _guestMiddleName;
        public string GuestMiddleName
        {
            get { return _guestMiddleName; }
            set
            {
                _guestMiddleName = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region GuestBirthDate
        private string _guestBirthDate;
        public string GuestBirthDate
        {
            get { return _guestBirthDate; }
            set
            {
                _guestBirthDate = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region GuestComment
        private string _guestComment;
        public string GuestComment
        {
            get { return _guestComment; }
            set
            {
                _guestComment = value;
                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        ///  Конструктор для публичного класса <see cref="GuestInformationScreen" />
        /// </summary>
        /// <param name="guestInfo">Информация о госте</param>
        /// <param name="canAddGuest">Определите, можно ли добавить гостя</param>
        /// <param name="viewManager">IViewManager</param>
        /// <param name="windowManager">WindowManager</param>
        /// <param name="pluginContextService">IPluginContextService</param>
        public GuestInformationScreen(GuestInfo guestInfo, bool canAddGuest, IViewManager viewManager, WindowManager windowManager, IPluginContextService pluginContextService)
        {
            DataContext = this;
            _viewManager = viewManager;
            _windowManager = windowManager;
            _pluginContextService = pluginContextService;

            // When Rank is null the null-conditional chain yields null, so both percentage fields
            // stay empty rather than showing "0".
            RankCashbackPercentage = guestInfo.Rank?.CashbackPercentage.ToString();
            RankWriteOffPercentage = guestInfo.Rank?.WriteOffPercentage.ToString();
            // Keeps up to two decimals without trailing zeros; 250.5 shows as "250.5".
            CurrentBalance = string.Format("{0:0.##}", guestInfo.CurrentBalance);
            GuestFirstName = guestInfo.FirstName;
            GuestSecondName = guestInfo.SecondName;
            GuestMiddleName = guestInfo.MiddleName;
            // A missing birth date leaves the field null. Otherwise the time part is dropped and
            // the date is written with the pattern stored in Settings.
            GuestBirthDate = guestInfo.BirthDate?.Date.ToString(Settings.Default.DateFormat);
            GuestComment = guestInfo.Comment;
            // Both consent flags are computed once here and are not changed anywhere else in the
            // window.
            IsMarketingCommunicationsAccepted = guestInfo.IsMarketingCommunicationsAccepted();
            IsPersonalDataProcessingAccepted = guestInfo.IsPersonalDataConsentAccepted();
            CanAddGuest = canAddGuest;
            // Runs last so the XAML bindings read properties that are already filled.
            InitializeComponent();
        }

        /// <summary>
        ///  Обработчик события нажатия кнопки "Добавить гостя" для <see cref="GuestInformationScreen" />
        /// </summary>
        private void AddGuest_Button_Click(object sender, RoutedEventArgs e)
        {
            // The caller sees true only after this button; the close button and other ways of
            // closing leave AddGuest false.
            AddGuest = true;
            Close();
        }

        /// <summary>
        ///  Обработчик события нажатия кнопки "Закрыть" для <see cref="GuestInformationScreen" />
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        /// <summary>
        /// Обработчик события нажатия кнопки "Редактировать комментарий"
        /// </summary>
        private void EditComment_Button_Click(object sender, RoutedEventArgs e)
        {
            // The windows are hidden while the keyboard is open and made visible again after it
            // returns or fails.
            _windowManager.HideAllWindows();
            // Stays null when the fallback finds no IViewManager. A null result leaves
            // GuestComment unchanged.
            string comment = null;
            try
            {
                // The current comment is passed in, so editing starts from the existing text.
                comment = _viewManager.ShowKeyboard("Редактирование комментария", GuestComment, true, Int32.MaxValue);
            }
            catch (Exception)
            {
                // Any exception from the first call leads to exactly one retry through a service
                // resolved from the plugin context. An exception thrown by the retry is not caught
                // here; it leaves the method once finally has run.
                var viewManager = _pluginContextService.GetService(typeof(IViewManager));
                if (viewManager != null)
                {
                    comment = ((IViewManager)viewManager).ShowKeyboard("Редактирование комментария", GuestComment, true, Int32.MaxValue);
                }
            }
            finally
            {
                // Runs on success, after the fallback, and when an exception escapes, so the
                // windows are not left hidden.
                _windowManager.VisualizeAllWindows();
            }
            if (comment != null)
            {
                // The setter raises PropertyChanged, so the bound text refreshes. An empty string
                // from the keyboard is accepted and clears the comment.
                GuestComment = comment;
            }
        }
    }
}
