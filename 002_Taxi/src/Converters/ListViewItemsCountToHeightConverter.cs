/*
 * Computes a height from a bound list: its item count times the item height passed as the
 * converter parameter, plus 12. Both directions run this same computation.
 */
namespace Taxi.Converters
{
    using System;
    using System.Collections;
    using Taxi.Diagnostics;
    using Xamarin.Forms;

    public class ListViewItemsCountToHeightConverter : IValueConverter
    {
        public static ListViewItemsCountToHeightConverter Instance = new ListViewItemsCountToHeightConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        private object DoWork(object value, object parameter)
        {
            try
            {
                var list = value as IList;
                int itemHeight = this.GetIntParameterOrThrow(parameter);

                // For example, 3 items at height 44 give 3 * 44 + 12 = 144.
                return (list.Count * itemHeight) + 12;
            }
            catch (Exception ex)
            {
                // A null or non-IList value, or a parameter that GetIntParameterOrThrow rejects,
                // ends up here and is logged, and the converter then returns 0.
                Logger.TrackError(ex, $"Unable to convert ListView items count to height:\n{ex}");
            }

            return 0;
        }
    }
}
