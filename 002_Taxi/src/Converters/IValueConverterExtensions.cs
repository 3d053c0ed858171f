namespace Taxi.Converters
{
  using System;
  using Xamarin.Forms;

  public static class IValueConverterExtensions
  {
    /// <summary>
    /// Accepts double, int or numeric string parameters, as XAML may supply any of these.
    /// </summary>
    public static int GetIntParameterOrThrow(this IValueConverter @this, object parameter)
    {
      if (parameter is double)
      {
        var smallKeyboardThreshold = (double) parameter;
        // Convert.ToInt32 rounds half to even: 2.5 becomes 2 and 3.5 becomes 4.
        return Convert.ToInt32(smallKeyboardThreshold);
      }

      if (parameter is int)
      {
        var smallKeyboardThreshold = (int) parameter;
        return smallKeyboardThreshold;
      }

      var stringKeyboardThreshold = parameter as string;
      if (stringKeyboardThreshold != null)
      {
        // Parses with the current culture. A non-numeric string throws FormatException.
        return int.Parse(stringKeyboardThreshold);
      }

      throw new ArgumentException($"Unsupported paramter of type {parameter.GetType().FullName}");
    }
  }
}
