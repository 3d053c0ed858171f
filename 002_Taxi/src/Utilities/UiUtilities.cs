/*
 * Supplies request parameters: the app's chosen language locale cut at the first hyphen and
 * lower-cased, so "en-US" becomes "en", and a platform string from the registered IPlatformType
 * service.
 */
using System.Linq;
using Taxi.Extension;
using Xamarin.Forms;

namespace Taxi.Utilities
{
    public static class UiUtilities
    {
        public static string GetDeviceLanguageCode()
        {
            return SettingsManager
                .Instance
                .Language
                .Locale()
                .Split('-')
                .First()
                .ToLower();
        }

        public static string GetPlatformUriParameter()
        {
            return DependencyService.Get<IPlatformType>().GetPlatformType();
        }
    }
}
