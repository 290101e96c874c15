/*
 * Runs a WPF window where campaign rewards are toggled on and off. The constructor copies any
 * preselected rewards into an observable collection before building the UI. Each toggle click adds
 * or removes its reward from SelectedRewards and reports the property as changed, so bindings over
 * the selection re-evaluate. Cancel just closes the window.
 */
using Resto.Front.Api.FenviLix.Models.PluginModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Resto.Front.Api.FenviLix.Views
{
    public partial class RewardScreen : Window, INotifyPropertyChanged
    {
        public RewardScreen(List<MarketingCampaignRewardInfo> marketingCampaignRewardInfos, List<PluginRewardInfo> selectedRewards = null)
        {
            // The window is its own binding source, so the XAML binds SelectedRewards and
            // MarketingCampaignRewards directly.
            DataContext = this;
            // The list passed in is copied, so toggling never changes the caller's list, and null
            // starts an empty selection.
            SelectedRewards = new(selectedRewards ?? new());
            MarketingCampaignRewards = marketingCampaignRewardInfos;
            // Both properties are set before InitializeComponent because their setters raise no
            // PropertyChanged, so values assigned later would not reach bindings already created.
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

        public List<MarketingCampaignRewardInfo> MarketingCampaignRewards { get; set; }

        public System.Collections.ObjectModel.ObservableCollection<PluginRewardInfo> SelectedRewards { get; set; }

        private void Select_Reward_Button_Click(object sender, RoutedEventArgs e)
        {
            var toggleButton = (System.Windows.Controls.Primitives.ToggleButton)sender;

            // A click from a toggle whose DataContext is not a reward is ignored.
            if (toggleButton.DataContext is not PluginRewardInfo reward)
            {
                return;
            }

            // Contains and Remove match through PluginRewardInfo.Equals, so a passed-in reward with
            // the same name, size and campaign counts as selected.
            if (SelectedRewards.Contains(reward))
            {
                SelectedRewards.Remove(reward);
            }
            else
            {
                SelectedRewards.Add(reward);
            }

            // Raised even though the collection reports its own item changes, because bindings
            // that take the collection itself as a value only re-run when the property is reported
            // changed.
            OnPropertyChanged(nameof(SelectedRewards));
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
