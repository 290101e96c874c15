using Resto.Front.Api.FenviLix.Models.PluginModels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace Resto.Front.Api.FenviLix.Views
{
    /// <summary>
    /// The cashier picks the guest's rewards, at most PossibleRewardsCount per campaign.
    /// </summary>
    public partial class RewardScreen : Window, INotifyPropertyChanged
    {
        private readonly List<PluginRewardInfo> _initialRewards;
        private bool _isApplied;

        public RewardScreen(List<MarketingCampaignRewardInfo> marketingCampaignRewardInfos, List<PluginRewardInfo> selectedRewards = null)
        {
            DataContext = this;
            // The passed list is the cached applied rewards, so the screen works on copies of it.
            _initialRewards = new(selectedRewards ?? new());
            CheckedRewards = new(_initialRewards);
            MarketingCampaignRewards = marketingCampaignRewardInfos;
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsTopmost { get; set; } = true;

        public List<MarketingCampaignRewardInfo> MarketingCampaignRewards { get; }

        public ObservableCollection<PluginRewardInfo> CheckedRewards { get; }

        /// <summary>
        /// The whole selection after Apply; the initial selection after Cancel or any other close.
        /// </summary>
        public IEnumerable<PluginRewardInfo> SelectedRewards => _isApplied ? CheckedRewards : _initialRewards;

        private void Select_Reward_Button_Click(object sender, RoutedEventArgs e)
        {
            var reward = (PluginRewardInfo)((ToggleButton)sender).DataContext;

            // Remove and Contains use PluginRewardInfo equality (name, size and campaign), not Id.
            if (!CheckedRewards.Remove(reward))
            {
                // A reselected applied reward goes back as the caller's instance, which keeps its
                // ItemId.
                CheckedRewards.Add(_initialRewards.FirstOrDefault(r => r.Equals(reward)) ?? reward);
            }

            // Re-runs both multi-bindings of every button.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CheckedRewards)));
        }

        private void Apply_Button_Click(object sender, RoutedEventArgs e)
        {
            _isApplied = true;
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
