using Resto.Front.Api.FenviLix.Models.PluginModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters;

/// <summary>
/// [campaign, selected rewards, reward] → true if the reward is selected (so it can be unselected)
/// or if fewer than PossibleRewardsCount rewards of the campaign are selected.
/// </summary>
internal class RewardCanBeSelectedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values[0] is not MarketingCampaignRewardInfo campaign
            || values[1] is not ICollection<PluginRewardInfo> selected
            || values[2] is not PluginRewardInfo reward)
        {
            return false;
        }

        return selected.Contains(reward)
            || selected.Count(r => r.MarketingCampaignId == campaign.Id) < campaign.PossibleRewardsCount;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
