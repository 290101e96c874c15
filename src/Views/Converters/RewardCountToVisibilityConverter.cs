/*
 * Turns a boolean bound value into WPF visibility: true shows the element, and false or null
 * collapses it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Resto.Front.Api.FenviLix.Views.Converters
{
    internal class RewardCountToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return Visibility.Collapsed;

			// A non-boolean value fails the cast and throws.
			return (bool)value ? Visibility.Visible : Visibility.Collapsed;
		}
		
		/// <summary>
		/// One-way only; binding back to the source throws.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
       
    }
}
