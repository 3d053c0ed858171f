/*
 * Maps a menu item's active flag to a text color. False gives a gray, while true or any non-bool
 * value gives black.
 */
namespace Taxi.Converters
{
    using System;
    using System.Globalization;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public class MenuItemStateToColorConverter : IValueConverter, IMarkupExtension
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color result = Color.Black;
            if (value is bool isActive)
            {
                if (!isActive)
                {
                    result = Color.FromHex("#817f75");
                }
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter.
            throw new NotSupportedException("Only one way bindings are supported with this converter");
        }

        /// <summary>
        /// Returning itself lets XAML use the converter directly as a markup extension, with no
        /// need to declare it as a resource.
        /// </summary>
        public object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
