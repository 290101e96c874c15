/*
 * Displays a header, a message, one button and an icon chosen by MessageIcon, and closes when the
 * button is pressed. The window is its own binding source. Each property raises PropertyChanged,
 * so later assignments refresh the view. No result is recorded, so the caller learns only that the
 * window closed.
 */
using Resto.Front.Api.FenviLix.Models.Enums;
using System.Runtime.CompilerServices;
using System.Windows;
using System.ComponentModel;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// Логика взаимодействия для MessageScreen.xaml
    /// </summary>
    public partial class MessageScreen : Window, INotifyPropertyChanged
    {
        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion
        #region Header

        private string _header;

        public string Header
        {
            get { return _header; }
            set
            {
                _header = value;
                // The explicit name matches what CallerMemberName would supply; renaming the
                // property needs this string changed too.
                OnPropertyChanged("Header");
            }
        }
        #endregion
        #region Message

        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged("Message");
            }
        }
        #endregion
        #region ButtonText
        /// <summary>
        /// Matches the constructor's default. A caller passing null replaces it with null.
        /// </summary>
        private string _buttonText = "Закрыть";

        public string ButtonText
        {
            get { return _buttonText; }
            set
            {
                _buttonText = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region Icon
        private MessageIcon _icon;
        public MessageIcon Icon
        {
            get { return _icon; }
            set
            {
                _icon = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed from _icon on every read. Icon's setter announces only "Icon", never this
        /// name.
        /// </summary>
        public int IconIndex
        {
            get { return (int)_icon; }
        }
        #endregion

        /// <summary>
        ///  Конструктор для класса MessageScreen
        /// </summary>
        /// <param name="header">Заголовок</param>
        /// <param name="message">Сообщение</param>
        /// <param name="buttonText">Текст кнопки</param>
        /// <param name="icon">Icon</param>
        public MessageScreen(string header, string message, string buttonText = "Закрыть", MessageIcon icon = MessageIcon.None)
        {
            // Assigned before the properties and InitializeComponent, so the bindings created
            // there resolve against this window and read the values already set.
            DataContext = this;
            Header = header;
            Message = message;
            ButtonText = buttonText;
            Icon = icon;
            InitializeComponent();
        }

        /// <summary>
        /// Обработчик события нажатия кнопки
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The only way this handler ends the window; no state is set first.
            Close();
        }
    }
}
