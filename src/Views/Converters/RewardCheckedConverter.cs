using Resto.Front.Api.FenviLix.Models.PluginModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters;

internal class RewardCheckedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Cast assumes the Window binding has resolved; an unset value would throw here.
        var selectedRewards = (ObservableCollection<PluginRewardInfo>)values[0];
        var reward = (PluginRewardInfo)values[1];

        // Checked state comes from PluginRewardInfo equality (size variants share one Id), not
        // from the toggle's own state.
        return selectedRewards.Contains(reward);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // Returning null with Mode OneWay means the toggle never writes back.
        return null;
    }
}
