using Taxi.Extension;

namespace Taxi.Droid
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text of a shared resource key in the app's language; an unknown key comes back as is.
        /// </summary>
        public static string Localize(this string key) => L10n.Localize(key, key);
    }
}
