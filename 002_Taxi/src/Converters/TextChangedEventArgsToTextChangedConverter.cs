using System;
using System.Globalization;
using Xamarin.Forms;

namespace Taxi.Converters
{
    /// <summary>
    /// Turns TextChanged event args into the new text, for event-to-command bindings.
    /// </summary>
    public class TextChangedEventArgsToTextChangedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as TextChangedEventArgs)?.NewTextValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
