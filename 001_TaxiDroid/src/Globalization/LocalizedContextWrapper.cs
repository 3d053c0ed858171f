using Android.Content;
using Android.Content.Res;

namespace Taxi.Droid.Globalization
{
    /// <summary>
    /// Gives the activity a context whose resources resolve in the app's chosen language.
    /// </summary>
    public class LocalizedContextWrapper : ContextWrapper
    {
        private LocalizedContextWrapper(Context @base) : base(@base)
        {
        }

        public static Context Wrap(Context @base, string language, string country)
        {
            var locale = new Java.Util.Locale(language, country);
            var configuration = new Configuration(@base.Resources.Configuration);
            configuration.SetLocale(locale);
            return new LocalizedContextWrapper(@base.CreateConfigurationContext(configuration));
        }
    }
}
