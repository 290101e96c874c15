using Resto.Front.Api.FenviLix.Models.PluginModels;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters;
internal class GiftCanBeSelectedConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // The nearest ItemsControl ancestor is the inner gift list, whose DataContext is the
        // campaign.
        var target = values[0];

        if (target is not MarketingCampaignGiftInfo marketingInfo)
        {
            // Without campaign data the button stays enabled.
            return true;
        }

        var gifts = (ObservableCollection<GiftInfo>)values[1];

        bool containGift = gifts.Any(g => g.Id == (Guid)values[2]);

        // Example: with PossibleGiftsCount 2 and two gifts of this campaign selected, other gifts
        // of it are disabled.
        bool haveEnoughPlaceForAnotherGift = gifts.Count(g => g.MarketingCampaignId == marketingInfo.Id) < marketingInfo.PossibleGiftsCount;

        // An already selected gift stays enabled so it can always be unselected.
        return containGift || haveEnoughPlaceForAnotherGift;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
