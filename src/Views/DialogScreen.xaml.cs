using System.Windows;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// Логика взаимодействия для DialogScreen.xaml
    /// </summary>
    public partial class DialogScreen : Window
    {
        /// <summary>
        /// Topmost by default so the dialog stays above the host's windows.
        /// </summary>
        private bool isTopmost = true;
        /// <summary>
        /// Поверх других окон
        /// </summary>
        public bool IsTopmost
        {
            get => isTopmost;
            set => isTopmost = value;
        }

        /// <summary>
        /// Нажата ли кнопка Принять
        /// </summary>
        public bool IsAccepted { get; private set; }

        /// <summary>
        /// Заголовок диалогового окна
        /// </summary>
        public string HeaderText { get; private set; }

        /// <summary>
        /// Сообщение в диалоговом окне
        /// </summary>
        public string MessageText { get; private set; }

        /// <summary>
        /// Текст кнопки "Принять"
        /// </summary>
        public string OkButtonText { get; private set; }

        /// <summary>
        /// Текст кнопки "Закрыть"
        /// </summary>
        public string CloseButtonText { get; private set; }

        /// <summary>
        /// Конструктор диалогового окна
        /// </summary>
        /// <param name="headerText">Заголовок</param>
        /// <param name="messageText">Сообщение</param>
        /// <param name="okButtonText">Текст кнопки Принять</param>
        /// <param name="closeButtonText">Текст кнопки Закрыть</param>
        public DialogScreen(string headerText, string messageText, string okButtonText, string closeButtonText)
        {
            // All values are assigned before InitializeComponent because these properties raise no
            // change notification, and bindings read them only when they are created.
            DataContext = this;
            HeaderText = headerText;
            MessageText = messageText;
            CloseButtonText = closeButtonText;
            OkButtonText = okButtonText;
            InitializeComponent();
        }

        /// <summary>
        /// Обработчик события нажатия кнопки "Принять"
        /// </summary>
        private void Ok_Button_Click(object sender, RoutedEventArgs e)
        {
            // IsAccepted is set before Close so the caller sees it after ShowDialog. Closing
            // through the Close button or the window frame leaves it false.
            IsAccepted = true;
            Close();
        }

        /// <summary>
        /// Обработчик события нажатия кнопки "Закрыть"
        /// </summary>
        private void Close_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
