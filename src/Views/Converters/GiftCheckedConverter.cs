using Resto.Front.Api.FenviLix.Models.PluginModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters;

internal class GiftCheckedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Cast assumes the Window binding has resolved; an unset value would throw here.
        var selectedGifts = (ObservableCollection<GiftInfo>)values[0];
        var giftId = (Guid)values[1];

        // Checked state comes from Id match, not from the toggle's own state.
        return selectedGifts.Any(sg => sg.Id == giftId);
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        // Returning null with Mode OneWay means the toggle never writes back.
        return null;
    }
}
