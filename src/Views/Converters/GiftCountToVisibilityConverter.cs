/*
 * Maps a boolean, despite the count in the name, to Visibility for a WPF binding: true shows the
 * element, while false or null collapses it so it takes no layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters
{
    class GiftCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }
            // The value must be a boxed bool; an int count such as 3 would throw
            // InvalidCastException.
            return ((bool)value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
