using Resto.Front.Api.FenviLix.Models.PluginModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters;
internal class RewardCanBeSelectedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // The nearest ItemsControl ancestor is the inner reward list, whose DataContext is the
        // campaign.
        if (values[0] is not MarketingCampaignRewardInfo marketingInfo)
        {
            // Without campaign data the button stays enabled.
            return true;
        }

        var gifts = (ObservableCollection<PluginRewardInfo>)values[1];

        // Matched by PluginRewardInfo equality: size variants share one Id.
        bool containGift = gifts.Contains((PluginRewardInfo)values[2]);

        // Example: with PossibleRewardsCount 2 and two rewards of this campaign selected, other
        // rewards of it are disabled.
        bool haveEnoughPlaceForAnotherGift = gifts.Count(g => g.MarketingCampaignId == marketingInfo.Id) < marketingInfo.PossibleRewardsCount;

        // An already selected gift stays enabled so it can always be unselected.
        return containGift || haveEnoughPlaceForAnotherGift;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
