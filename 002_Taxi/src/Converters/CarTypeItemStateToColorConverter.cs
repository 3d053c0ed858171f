/*
 * Maps a bound flag to a theme color from application resources, for one-way bindings only.
 * ProvideValue returns the converter itself, so XAML can use it directly as a markup extension.
 */
namespace Taxi.Converters
{
  using System;
  using System.Globalization;
  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;

  public class CarTypeItemStateToColorConverter : IValueConverter, IMarkupExtension
  {
    public CarTypeItemStateToColorConverter()
    {

    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        // Both resource keys are read on every call, so each must exist and hold a Color. True
        // gives AccentColor; false, null or a non-bool keeps DarkGrayColor.
        Color color = (Color)Application.Current.Resources["DarkGrayColor"];
        if (value is bool b && b)
        {
            color = (Color)Application.Current.Resources["AccentColor"];
        }

        return color;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotSupportedException("Only one way bindings are supported with this converter");
    }

    public object ProvideValue(IServiceProvider serviceProvider)
    {
      return this;
    }
  }
}
