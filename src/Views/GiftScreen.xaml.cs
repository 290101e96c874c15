using Resto.Front.Api.FenviLix.Models.PluginModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Resto.Front.Api.FenviLix.Views
{
    public partial class GiftScreen : Window, INotifyPropertyChanged
    {
        public GiftScreen(List<MarketingCampaignGiftInfo> marketingCampaignGiftInfos, List<GiftInfo> selectedGifts = null)
        {
            // The window is its own binding source, so the XAML binds SelectedGifts and
            // MarketingCampaignGifts directly.
            DataContext = this;
            // Copies the passed list, so toggles never change the caller's list; null starts with
            // no selection.
            SelectedGifts = new(selectedGifts ?? new());
            MarketingCampaignGifts = marketingCampaignGiftInfos;
            // Properties are set before InitializeComponent so the first binding pass already sees
            // them.
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsTopmost { get; set; } = true;

        public void OnPropertyChanged([CallerMemberName] string prop = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(prop));
            }
        }

        public List<MarketingCampaignGiftInfo> MarketingCampaignGifts { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<GiftInfo> SelectedGifts { get; set; }

        private void Select_Gift_Button_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;

            if (toggleButton.DataContext is not GiftInfo gift)
            {
                return;
            }

            // Contains and Remove match by Id through GiftInfo.Equals, so a passed-in gift with
            // the same Id counts as selected.
            if (SelectedGifts.Contains(gift))
            {
                SelectedGifts.Remove(gift);
            }
            else
            {
                SelectedGifts.Add(gift);
            }

            // Raised after every toggle so both multi-bindings re-run their converters for all
            // buttons.
            OnPropertyChanged(nameof(SelectedGifts));
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
