/*
 * Turns a gift count into an enabled flag for a WPF binding: true only when the count is positive,
 * false for null, zero or negative.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace Resto.Front.Api.FenviLix.Views.Converters
{
    class GiftCountToEnableConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return false;
            }
            // A non-null value that is not a boxed int throws InvalidCastException here.
            return (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only, so a binding that writes back throws.
            throw new NotImplementedException();
        }
    }
}
