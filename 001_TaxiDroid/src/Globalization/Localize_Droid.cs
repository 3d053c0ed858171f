using System.Globalization;
using Taxi.Globalization;
using Xamarin.Forms;

[assembly: Dependency(typeof(Taxi.Droid.Globalization.Localize_Droid))]

namespace Taxi.Droid.Globalization
{
    /// <summary>
    /// The device's locale, and the culture that formatting in the app follows.
    /// </summary>
    public class Localize_Droid : ILocalize
    {
        public string GetCurrent() => Java.Util.Locale.Default.ToLanguageTag();

        public void SetLocale() => SetLocale(GetCurrent());

        public void SetLocale(string locale)
        {
            var culture = new CultureInfo(locale);
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.CurrentCulture = culture;
            CultureInfo.CurrentUICulture = culture;
        }
    }
}
