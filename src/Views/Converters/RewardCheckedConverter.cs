using Resto.Front.Api.FenviLix.Models.PluginModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters;

/// <summary>
/// [selected rewards, reward] → whether the reward is selected, by PluginRewardInfo equality (not
/// by Id, which size variants share).
/// </summary>
internal class RewardCheckedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        return values[0] is ICollection<PluginRewardInfo> selected && values[1] is PluginRewardInfo reward
            && selected.Contains(reward);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
