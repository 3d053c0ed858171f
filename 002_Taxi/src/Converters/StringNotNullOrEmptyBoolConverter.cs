/*
 * Reports whether a bound value is a string with at least one non-whitespace character. Badge uses
 * it to show itself only when it has text.
 */
namespace Taxi.Converters
{
    using System;
    using Xamarin.Forms;

    public class StringNotNullOrEmptyBoolConverter : IValueConverter
    {
        public static StringNotNullOrEmptyBoolConverter Instance = new StringNotNullOrEmptyBoolConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converting back applies the same test, so a bool coming back yields false because it
            // is not a string.
            return DoWork(value, parameter);
        }

        private static object DoWork(object value, object parameter)
        {
            // A non-string value also becomes null through as, so it converts to false just like
            // null.
            var val = value as string;

            if (val == null)
            {
                return false;
            }
            else
            {
                return !string.IsNullOrWhiteSpace(val);
            }
        }
    }
}
