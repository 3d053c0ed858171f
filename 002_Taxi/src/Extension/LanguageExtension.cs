/*
 * Converts between the Language enum, full locale names, two-letter language codes and language
 * names. Locale maps each known language to its full locale constant and returns null for any
 * other value. FromLocale reads only the code before the first dash. FromString parses an enum
 * name without regard to case, and the string Locale overload chains FromString into Locale.
 */
using System.Linq;
using Taxi.Helpers;

namespace Taxi.Extension
{
    public static class LanguageExtension
    {
        public static string Locale(this Language lang)
        {
            switch (lang)
            {
                case Language.English:
                    return Constants.LocaleEnUs;

                case Language.Russian:
                    return Constants.LocaleRuRu;

                case Language.Ukrainian:
                    return Constants.LocaleUkUa;

                case Language.Azerbaijani:
                    return Constants.LocaleAzLatn;

                case Language.French:
                    return Constants.LocaleFrFr;

                // Unknown and any other value fall here, so callers must handle a null locale.
                default:
                    return null;
            }
        }

        /// <summary>
        /// Example: "french" parses to French and gives "fr-FR"; an unparsable string gives Unknown
        /// and then null.
        /// </summary>
        public static string Locale(this string langString) => Locale(FromString(langString));

        /// <summary>
        /// locale must not be null, since Split is called on it directly.
        /// </summary>
        public static Language FromLocale(this string locale)
        {
            // Matches case-sensitively on the part before the first '-'. Only en, ru, uk, az and fr
            // are recognised; every other code gives Unknown.
            switch (locale.Split('-').First())
            {
                case Constants.LangCodeEn:
                    return Language.English;

                case Constants.LangCodeRu:
                    return Language.Russian;

                case Constants.LangCodeUk:
                    return Language.Ukrainian;

                case Constants.LangCodeAz:
                    return Language.Azerbaijani;

                case Constants.LangCodeFr:
                    return Language.French;

                default:
                    return Language.Unknown;
            }
        }

        public static Language FromString(this string langString)
        {
            // Enum.TryParse also accepts numeric strings, which map to the value with that number.
            if (!System.Enum.TryParse(langString, ignoreCase: true, out Language lang))
            {
                return Language.Unknown;
            }

            return lang;
        }
    }
}
