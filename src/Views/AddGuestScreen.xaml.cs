using Resto.Front.Api.FenviLix.Models.Enums;
using System.Windows;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// The screen for adding a guest 
    /// </summary>
    public partial class AddGuestScreen : Window
    {
        public bool IsTopmost { get; set; } = true;

        /// <summary>
        /// The AddGuestScreenResult property.
        /// </summary>
        public AddGuestScreenResult AddGuestScreenResult { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public AddGuestScreen()
        {
            // The window is its own binding source; this is set before InitializeComponent so
            // bindings created while loading already see it.
            DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Handler Add_Guest_Button.Click
        /// </summary>
        private void Add_Guest_Button_Click(object sender, RoutedEventArgs e)
        {
            // The result is set before Close so the caller can read it once the dialog returns.
            // Closing by other means leaves the default None.
            AddGuestScreenResult = AddGuestScreenResult.AddGuest;
            Close();
        }

        /// <summary>
        /// Handler Cancel_Button.Click
        /// </summary>
        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            // Cancel is stored explicitly, so the caller can tell it apart from None when the
            // window is closed without a button.
            AddGuestScreenResult = AddGuestScreenResult.Cancel;
            Close();
        }

        /// <summary>
        /// Handler Search_Guest_By_Phone_Button.Click
        /// </summary>
        private void Search_Guest_By_Phone_Button_Click(object sender, RoutedEventArgs e)
        {
            AddGuestScreenResult = AddGuestScreenResult.SearchGuestByPhone4LastDigits;
            Close();
        }
    }
}
