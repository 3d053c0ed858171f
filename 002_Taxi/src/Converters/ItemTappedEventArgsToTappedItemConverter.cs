/*
 * Extracts the tapped item from ItemTappedEventArgs for one-way bindings. Any other value,
 * including null, yields null instead of an exception.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Taxi.Converters
{
    public class ItemTappedEventArgsToTappedItemConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as ItemTappedEventArgs)?.Item;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
