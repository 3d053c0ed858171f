/*
 * Yields true when the bound string is null, empty or a single dash, and false otherwise.
 * ConvertBack applies the same test, and the static Instance lets bindings share one object.
 */
namespace Taxi.Converters
{
  using System;
  using System.Globalization;
  using Xamarin.Forms;

  public class CarTimeTriggerConverter : IValueConverter
  {
    public static CarTimeTriggerConverter Instance = new CarTimeTriggerConverter();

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
      // A non-string, non-null value fails the cast with InvalidCastException, and parameter is
      // ignored.
      return string.IsNullOrEmpty((string) value) || (string) value == "-";
    }
  }
}
