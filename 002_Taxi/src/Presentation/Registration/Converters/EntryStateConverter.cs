/*
 * Maps an EntryState to an entry's colour: Error to red, Success to green, and Normal or any value
 * that is not an EntryState to the light grey #EAEAEA.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Taxi.Presentation.Registration.Converters
{
    public class EntryStateConverter : IValueConverter
    {
        /// <summary>
        /// One shared instance can serve every binding, since the converter holds no state.
        /// </summary>
        public static EntryStateConverter Instance = new EntryStateConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        /// <summary>
        /// ConvertBack runs the same state-to-colour mapping as Convert, so it also returns a Color
        /// and never an EntryState.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoWork(value, parameter);
        }

        private static object DoWork(object value, object parameter)
        {
            if (value is EntryState state)
            {
                switch (state)
                {
                    case EntryState.Normal:
                        return Color.FromHex("#EAEAEA");
                    case EntryState.Error:
                        return Color.Red;
                    case EntryState.Success:
                        return Color.Green;
                }
            }

            return Color.FromHex("#EAEAEA");
        }
    }
}
