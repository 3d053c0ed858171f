/*
 * Colors one tip option's text: the option whose parameter equals the bound selected tip index
 * gets the application's BlueColor resource, and every other option is black. Any failed cast or
 * lookup is logged and black is returned.
 */
using System;
using System.Globalization;
using Taxi.Converters;
using Xamarin.Forms;

namespace Taxi.Presentation.Main.DriverInfoBottomMenu.Converters
{
    public class TipIndexToTextColorConverter : IValueConverter
    {
        public static TipIndexToTextColorConverter Instance = new TipIndexToTextColorConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        private object DoWork(object value, object parameter)
        {
            try
            {
                // Convert and ConvertBack both come here; a missing BlueColor key makes the
                // resource indexer throw, which also ends in the black fallback.
                return (int)value == this.GetIntParameterOrThrow(parameter) ? (Color)Application.Current.Resources["BlueColor"] : Color.Black;
            }
            catch (Exception ex)
            {
                Diagnostics.Logger.TrackError(ex, $"Can not convert tip index to text color:\n {ex}");
            }

            return Color.Black;
        }
    }
}
