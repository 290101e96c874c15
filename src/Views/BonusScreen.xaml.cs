/*
 * Shows a guest's bonus balance and the sum allowed for write-off, and records whether the user
 * chose to write off bonuses. The window is its own binding source. Its properties are filled
 * before InitializeComponent, so the XAML bindings start with those values. The caller reads
 * WriteOffBonuses once the window has closed.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using Resto.Front.Api.FenviLix.Models.PluginModels;
using System.ComponentModel;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// Логика взаимодействия для BonusScreen.xaml
    /// </summary>
    public partial class BonusScreen : Window, INotifyPropertyChanged
    {
        #region IsTopMost
        bool isTopmost = false;

        /// <summary>
        /// Set through a plain field that raises no PropertyChanged, so a value assigned after the
        /// bindings exist is not pushed to the view.
        /// </summary>
        public bool IsTopmost { get => isTopmost; set => isTopmost = value; }
        #endregion

        #region PropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the Balance setter reports
        /// "Balance". With no subscriber the call does nothing.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
        }
        #endregion

        #region Balance

        private string _balance = null;

        public string Balance
        {
            get { return _balance; }
            set
            {
                _balance = value;
                OnPropertyChanged();
            }
        }
        #endregion
        #region AvailableWriteOffSum

        private string _availableWriteOffSum = null;

        public string AvailableWriteOffSum
        {
            get { return _availableWriteOffSum; }
            set
            {
                _availableWriteOffSum = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Becomes true only in the write-off handler; Save or any other way of closing leaves it
        /// false.
        /// </summary>
        public bool WriteOffBonuses { get; private set; }

        public bool IsWriteOffEnabled { get; private set; }

        public BonusScreen(BalanceInfo balanceInfo)
        {
            // Set first so that the bindings created in InitializeComponent resolve against this
            // window.
            DataContext = this;
            // A null balance or a zero limit leaves nothing to write off. The sum is written in
            // the current culture, as decimal.Parse reads it back in the caller.
            var sum = balanceInfo?.MaxSpentSum ?? 0;
            // The format keeps at most two decimals and drops trailing zeros: 12.348 gives "12.35"
            // and 100 gives "100". A null balanceInfo shows "0".
            Balance = string.Format("{0:0.##}", balanceInfo?.CurrentBalance ?? 0);
            AvailableWriteOffSum = sum.ToString();
            // The write-off button is enabled only for a positive sum, so a null balance or a zero
            // limit disables it.
            IsWriteOffEnabled = sum > 0;
            InitializeComponent();
        }

        private void Write_Off_Button_Click(object sender, RoutedEventArgs e)
        {
            WriteOffBonuses = true;
            Close();
        }

        private void Save_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
