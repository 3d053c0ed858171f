/*
 * Maps an integer rating to a star image resource name for one star position, so each star in a
 * row can bind the same rating with its own parameter. Any failed cast or parameter read is logged
 * and the unselected image is returned.
 */
using System;
using System.Globalization;
using Taxi.Converters;
using Xamarin.Forms;

namespace Taxi.Presentation.Main.DriverInfoBottomMenu.Converters
{
    public class RatingToStarImageConverter : IValueConverter
    {
        public static RatingToStarImageConverter Instance = new RatingToStarImageConverter();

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
                // A star is lit when the rating reaches its position: rating 3 with parameter 2
                // gives ic_star_selected, with parameter 4 ic_star_unselected.
                return (int)value >= this.GetIntParameterOrThrow(parameter) ? "ic_star_selected" : "ic_star_unselected";
            }
            catch (Exception ex)
            {
                Diagnostics.Logger.TrackError(ex, $"Can not convert rating to image resource:\n {ex}");
            }

            return "ic_star_unselected";
        }
    }
}
