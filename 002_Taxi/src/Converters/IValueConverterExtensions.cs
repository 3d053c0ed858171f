/*
 * Lets a converter read an integer parameter given as a double, an int or a numeric string, and
 * throws ArgumentException for other types.
 */
namespace Taxi.Converters
{
  using System;
  using Xamarin.Forms;

  public static class IValueConverterExtensions
  {
    public static int GetIntParameterOrThrow(this IValueConverter @this, object parameter)
    {
      if (parameter is double)
      {
        // Convert.ToInt32 rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
        return Convert.ToInt32((double) parameter);
      }

      if (parameter is int)
      {
        return (int) parameter;
      }

      var stringParameter = parameter as string;
      if (stringParameter != null)
      {
        return int.Parse(stringParameter);
      }

      throw new ArgumentException($"Unsupported paramter of type {parameter.GetType().FullName}");
    }
  }
}
