/*
 * Reduces focus event arguments to their IsFocused flag. The value must be a FocusEventArgs, and
 * converting back throws NotSupportedException.
 */
namespace Taxi.Converters
{
  using System;
  using System.Globalization;
  using Xamarin.Forms;

  public class FocusEventArgsToValueConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      return (value as FocusEventArgs).IsFocused;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException();
    }
  }
}
