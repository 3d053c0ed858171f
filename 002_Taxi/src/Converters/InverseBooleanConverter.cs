/*
 * Negates a bound bool in both directions, since negation undoes itself. The static Instance and
 * ProvideValue, which returns the object itself, let XAML reference it without a resource entry.
 */
namespace Taxi.Converters
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public class InverseBooleanConverter : IValueConverter, IMarkupExtension
    {
        public static InverseBooleanConverter Instance = new InverseBooleanConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        private object DoWork(object value, object parameter)
        {
            // The unboxing cast needs a bool; null or any other type throws.
            return !(bool) value;
        }
    }
}
