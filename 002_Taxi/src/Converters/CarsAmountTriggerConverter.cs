/*
 * Tests whether a bound integer reaches a threshold taken from the string parameter, which
 * defaults to 1. Both directions run the same test.
 */
namespace Taxi.Converters
{
  using System;
  using System.Globalization;
  using Xamarin.Forms;

  public class CarsAmountTriggerConverter : IValueConverter
  {
    public static CarsAmountTriggerConverter Instance = new CarsAmountTriggerConverter();

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DoWork(value, parameter);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return DoWork(value, parameter);
    }

    private static object DoWork(object value, object parameter)
    {
      var threshold = 1;

      if (parameter != null)
      {
        var s = (string) parameter;
        if (!string.IsNullOrEmpty(s))
        {
            // On unparsable text TryParse writes 0, so the threshold drops to 0 rather than
            // staying at 1. For example, parameter "3" with value 2 gives false.
            int.TryParse(s, out threshold); 
        }
      }

      return (int) value >= threshold;
    }
  }
}
