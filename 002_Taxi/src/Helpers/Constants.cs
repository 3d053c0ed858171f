/*
 * Collects string and char constants for bot and page addresses, locale names, language codes,
 * display names of languages, the currency sign and an email domain. The locale names and the
 * two-letter codes are paired by language. LanguageExtension maps between those pairs, and L10n
 * compares against LocaleUkUa.
 */
namespace Taxi.Helpers
{
    public static class Constants
    {
        #region Bot
        public const string BondTelegramBotUrl = @"https://t.me/example_dispatch_helper/";
        #endregion

        #region View
        public const string BlankPageUrl = @"about:blank";
        #endregion

        #region Locale
        public const string LocaleEnUs = @"en-US";

        public const string LocaleRuRu = @"ru-RU";

        public const string LocaleUkUa = @"uk-UA";

        /// <summary>
        /// Unlike the others, this name is a language plus script and has no region part.
        /// </summary>
        public const string LocaleAzLatn = @"az-Latn";

        public const string LocaleFrFr = @"fr-FR";
        #endregion

        #region Locale code
        /// <summary>
        /// These codes must equal the part before the first dash of the matching locale names
        /// above, since FromLocale matches on it.
        /// </summary>
        public const string LangCodeEn = @"en";

        public const string LangCodeRu = @"ru";

        public const string LangCodeUk = @"uk";

        public const string LangCodeAz = @"az";

        public const string LangCodeFr = @"fr";
        #endregion

        #region Language
        public const string EnglishLang = @"English";

        public const string RussianLang = @"Русский";

        public const string UkrainianLang = @"Українська";

        public const string AzerbaijaniLang = @"Azerbaijani";

        public const string FrenchLang = "Français";
        #endregion

        public const char CurrencySymbol = '₴';

        #region Email

        /// <summary>
        /// A static field, not a const, so its value can be reassigned at run time.
        /// </summary>
        public static string DefaultDomain = "cab-service.example";

        #endregion
    }
}
