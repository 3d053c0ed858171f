using System;
using System.Globalization;
using Xamarin.Forms;

namespace Taxi.Converters
{
    /// <summary>
    /// Turns SelectedItemChanged event args into the selected item, for event-to-command bindings.
    /// </summary>
    public class SelectedItemEventArgsToSelectedItemConverter : IValueConverter
    {
        public static SelectedItemEventArgsToSelectedItemConverter Instance = new SelectedItemEventArgsToSelectedItemConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as SelectedItemChangedEventArgs)?.SelectedItem;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
