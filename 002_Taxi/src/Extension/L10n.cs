/*
 * Chooses a locale and looks up translated strings from the app's resource set. SetLocale with an
 * argument stores the choice, sets the resource culture and tells the platform service, in that
 * order. Localize prefers the stored choice over the device locale and trims it to a language
 * code. The one exception is Ukrainian, which keeps its full form.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using JetBrains.Annotations;
using Taxi.Globalization;
using Taxi.Helpers;
using Taxi.Resx;
using Xamarin.Forms;

namespace Taxi.Extension
{
    public class L10n
    {
        private const string ResourceId = @"Taxi.Resx.AppResources";

        /// <summary>
        /// Created on first lookup; the resources are read from the assembly that holds
        /// TranslateExtension.
        /// </summary>
        private static readonly Lazy<ResourceManager> ResMgr = new Lazy<ResourceManager>(() => new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly));

        public static string SelectedLocale { get; set; }

        public static void SetLocale()
        {
            DependencyService.Get<ILocalize>().SetLocale();
        }

        public static void SetLocale([NotNull] string locale)
        {
            SelectedLocale = locale;

            // new CultureInfo throws for an unknown name, and it does so before SelectedLocale
            // reaches the platform service.
            AppResources.Culture = new CultureInfo(SelectedLocale);

            DependencyService.Get<ILocalize>().SetLocale(SelectedLocale);
        }

        public static string DeviceLocale()
        {
            return DependencyService.Get<ILocalize>().GetCurrent();
        }

        public static string Localize(string key, string comment)
        {
            string locale = SelectedLocale ?? DeviceLocale();
            if (locale != Constants.LocaleUkUa)
            {
                // Example: "en-US" becomes "en" and "az-Latn" becomes "az", while "uk-UA" is used
                // unchanged.
                locale = locale.Split('-').First().ToLower();
            }

            // A key with no entry in the resources yields the key itself, so the UI shows the raw
            // key rather than null.
            return ResMgr.Value.GetString(key, new CultureInfo(locale)) ?? key;
        }
    }
}
