/*
 * Builds the HTTPS addresses of the server pages the app shows in web views, such as account,
 * history, cashback, tariffs, payment and the where-to page. Every URI starts from the session's
 * current Domain, which is read on each call, so it follows city changes. Most URIs also add the
 * language code, the platform fragment and the session cookie as query parameters. Dependencies
 * can be passed in and otherwise come from the shared instances.
 */
using System;
using Plugin.Geolocator.Abstractions;
using Taxi.DataAccess;
using Taxi.Helpers;
using Xamarin.Forms;

namespace Taxi.Networking
{
    public class WebViewUriBuilder
    {
        private readonly TaxiSession _session;
        private readonly SettingsManager _settings;
        private readonly UserDataManager _dataManager;
        private readonly IPlatformType _platformType;

        /// <summary>
        /// Any argument left null is replaced by the shared instance, or by the Xamarin
        /// DependencyService in the case of the platform type.
        /// </summary>
        public WebViewUriBuilder(
            TaxiSession session = null,
            SettingsManager settings = null,
            UserDataManager userDataManager = null,
            IPlatformType platformType = null)
        {
            _session = session ?? Core.Singletone<TaxiSession>.Instance;
            _settings = settings ?? SettingsManager.Instance;
            _dataManager = userDataManager ?? Core.Singletone<UserDataManager>.Instance;
            _platformType = platformType ?? DependencyService.Get<IPlatformType>();
        }

        public Uri GetAccountAndCardsUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/terminals//webview2024/");

            var query = $"phone={_session.UserModel?.PhoneNumber}";
            query += $"&lang={_settings.LanguageCode}";
            // The result of GetPlatformType is appended with no separator added here.
            query += _platformType.GetPlatformType();
            query += $"&cookie={_dataManager.Cookie}";
            // UriBuilder adds the leading '?' itself, so the query string is built without one.
            builder.Query = query;
            return builder.Uri;
        }

        public Uri GetHistoryUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/ordershistory//ios2019/");
            var query = $"cookie={_dataManager.Cookie}";
            query += _platformType.GetPlatformType();
            query += $"&lang={_settings.LanguageCode}";
            builder.Query = query;
            return builder.Uri;
        }

        public Uri GetFamilyUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/family//ios2019/");
            builder.Query = $"cookie={_dataManager.Cookie}&lang={_settings.LanguageCode}";
            return builder.Uri;
        }

        public Uri GetBusinessUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/forbusiness//ios2019/");
            return builder.Uri;
        }

        public Uri GetCashbackUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/cashback//ios2019/");
            builder.Query = $"lang={_settings.LanguageCode}&cookie={_dataManager.Cookie}";
            return builder.Uri;
        }

        public Uri GetBounusUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/sharebonus//ios2019/");
            builder.Query = $"cookie={_dataManager.Cookie}&lang={_settings.LanguageCode}";
            return builder.Uri;
        }

        public Uri GetTariffsUri()
        {
            var builder = new UriBuilder($"https://{_session.Domain}/calcprice//webview2019/");
            builder.Query = $"lang={_settings.LanguageCode}";
            return builder.Uri;
        }

        public Uri GetPayByCardUri(string currentOrderId, int tips)
        {
            // Built as a plain string rather than through UriBuilder, with lang already included.
            // Tips are added only when positive: tips of 20 add &addtipsuah=20, and tips of 0 add
            // nothing.
            string url = $"https://{_session.Domain}/taxiorder/{currentOrderId}/payios/?lang={_settings.LanguageCode}";
            if (tips > 0)
            {
                url += string.Format("&addtipsuah={0}", tips);
            }
            return new Uri(url);
        }

        public Uri GetCargoTaxiUrl(
            string path,
            Position position)
        {
            var builder = new UriBuilder($"https://{_session.Domain}/{path}");

            string query = $"lang={_settings.LanguageCode}{_platformType.GetPlatformType()}&ver={ApplicationVersion.Current}";

            // The cookie is sent only when one exists, unlike the account, history, family,
            // cashback and bonus pages, which always include it.
            if (_dataManager.IsCookieExists())
            {
                query += $"&cookie={_dataManager.Cookie}";
            }

            // coox carries the latitude and cooy the longitude, both formatted with CultureHelper.
            // A null position leaves both out.
            if (position != null)
            {
                query += $"&coox={CultureHelper.DoubleToString(position.Latitude)}" +
                    $"&cooy={CultureHelper.DoubleToString(position.Longitude)}";
            }

            builder.Query = query;
            return builder.Uri;
        }

        public Uri GetWebViewMenuUri(string path)
        {
            var builder = new UriBuilder($"https://{_session.Domain}{path}");
            var query = $"lang={_settings.LanguageCode}";
            query += _platformType.GetPlatformType();

            if (_dataManager.IsCookieExists())
            {
                query += $"&cookie={_dataManager.Cookie}";
            }

            builder.Query = query;
            return builder.Uri;
        }

        public Uri GetWhereToUrl(string path)
        {
            var builder = new UriBuilder($"https://{_session.Domain}{path}");
            var query = $"lang={_settings.LanguageCode}";
            query += _platformType.GetPlatformType();
            query += $"&ver={ApplicationVersion.Current}";

            if (_dataManager.IsCookieExists())
            {
                query += $"&cookie={_dataManager.Cookie}";
            }

            // LocationName is either the GPS address or the user's edited one. Addresses are
            // escaped with Uri.EscapeDataString because they may contain spaces, commas or
            // non-Latin letters.
            var fromString = _session.LocationName;
            if (!string.IsNullOrEmpty(fromString))
            {
                query += $"&addr={Uri.EscapeDataString(fromString)}";
            }

            var toString = _session.FinishLocationName;
            if (!string.IsNullOrEmpty(toString))
            {
                query += $"&end_addr={Uri.EscapeDataString(toString)}";
            }
            // The settings' own query fragment goes last, after the address parameters.
            query += _settings.Query();

            builder.Query = query;
            return builder.Uri;
        }
    }
}
