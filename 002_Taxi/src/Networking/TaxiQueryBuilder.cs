/*
 * Builds the HTTPS addresses the taxi client sends to its backend, one static method per server
 * action: config and city data, sign-up and code checks, geocoding and search, price and car-time
 * estimates, placing, tracking, paying for, rating and cancelling orders, and web-view pages. Each
 * method puts the caller's domain, and for geocoder calls a geocoder path, in front of a fixed
 * path, then joins query pairs with '&'. Device language and the platform parameter come from
 * UiUtilities unless the caller passes them in. Argument values go into the query as given, with
 * no escaping, except the feedback text. No state is shared, so the methods can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Taxi.Model;
using Taxi.Utilities;

namespace Taxi.Networking
{
    /// <summary>
    /// Stateless helper; every member is static and only turns its arguments, plus the UiUtilities
    /// language and platform values, into a Uri or string.
    /// </summary>
    public static class TaxiQueryBuilder
    {
	    /// <summary>
	    /// The cookie is optional; with the default empty string the request goes out with only
	    /// lang and showmenu=1.
	    /// </summary>
	    public static Uri GetConfigUri(string domain, string lang, string cookie = "")
	    {
		    var uriBuilder = new UriBuilder($"https://{domain}/root//cities/");

		    var query = $"lang={lang}&showmenu=1";
		    if(!string.IsNullOrEmpty(cookie))
				query += $"&cookie={cookie}";
		    uriBuilder.Query = query;

			return uriBuilder.Uri;
	    }

		public static Uri GetPromocodeUri(string domain, string cookie, string platform, string lang, string promocode)
	    {
		    var uriBuilder = new UriBuilder($"https://{domain}/promocodes//check/");

		    // The platform value from UiUtilities is placed after an explicit '&', so the result
		    // is "lang=...&promocode=...&" followed by that text.
		    var query = $"lang={lang}&promocode={promocode}&{UiUtilities.GetPlatformUriParameter()}";
		    if(!string.IsNullOrEmpty(cookie))
				query += $"&cookie={cookie}";
		    uriBuilder.Query = query;

			return uriBuilder.Uri;
	    }

		public static Uri GetUserStatusUri(string domain, string cookie)
        {
            // Unlike the JSON variants below, this one reads platform and language from the device
            // itself rather than from its arguments.
            return new Uri($"https://{domain}/root/Sajt/getuserstatus///?{UiUtilities.GetPlatformUriParameter()}&cookie={cookie}&lang={UiUtilities.GetDeviceLanguageCode()}");
        }

        public static Uri GetUserStatusJsonUri(string domain, string cookie, string platform, string lang)
        {
            // The platform string from the caller becomes the first query item as it stands, ahead
            // of cookie and lang.
            return new Uri($"https://{domain}/root/Sajt/getuserstatusjson///?{platform}&cookie={cookie}&lang={lang}");
        }

        /// <summary>
        /// Identical to GetUserStatusJsonUri except for the getuserstatusjson2 path.
        /// </summary>
        public static Uri GetUserStatusJson2Uri(string domain, string cookie, string platform, string lang)
        {
            return new Uri($"https://{domain}/root/Sajt/getuserstatusjson2///?{platform}&cookie={cookie}&lang={lang}");
        }

		/// <summary>
		/// Identical to the other JSON status builders except for the getuserstatusjson3 path.
		/// </summary>
		public static Uri GetUserStatusJson3Uri(string domain, string cookie, string platform, string lang)
		{
			return new Uri($"https://{domain}/root/Sajt/getuserstatusjson3///?{platform}&cookie={cookie}&lang={lang}");
		}

		/// <summary>
		/// The SMS, phone-call and Telegram sign-up builders send the same phone, platform and lang
		/// values and differ only in path.
		/// </summary>
		public static Uri GetRegisterViaSmsUri(string domain, string phoneNumber)
        {
            return new Uri($"https://{domain}/newclient///?phone={phoneNumber}&{UiUtilities.GetPlatformUriParameter()}&lang={UiUtilities.GetDeviceLanguageCode()}");
        }

        public static Uri GetRegisterViaPhoneCallUri(string domain, string phoneNumber)
        {
            return new Uri($"https://{domain}/newclient//sendcall/?phone={phoneNumber}&{UiUtilities.GetPlatformUriParameter()}&lang={UiUtilities.GetDeviceLanguageCode()}");
        }

	    public static Uri GetRegisterViaTelegramUri(string domain, string phoneNumber)
	    {
		    return new Uri($"https://{domain}/telegram//sendcode/?phone={phoneNumber}&{UiUtilities.GetPlatformUriParameter()}&lang={UiUtilities.GetDeviceLanguageCode()}");
	    }

        public static Uri GetCheckUserVerificationByPhoneCallUri(string domain, string phoneNumber)
        {
            // Unlike the three sign-up requests it follows, this check sends no lang parameter.
            return new Uri($"https://{domain}/newclient//checkcall/?phone={phoneNumber}&{UiUtilities.GetPlatformUriParameter()}");
        }

        /// <summary>
        /// Gets the address from coordinates URI.
        /// </summary>
        /// <returns>The address from coordinates URI.</returns>
        /// <param name="lat">Lat.</param>
        /// <param name="lng">Lng.</param>
        /// <param name="coor">Coor.</param>
        public static Uri GetAddressFromCoordinatesUri(string domain, string geocoder, string lat, string lng, string coor, string cookie = null)
        {
            var uriBuilder = new UriBuilder($"https://{domain}{geocoder}getaddrbycoo/");

            var query = $"coox={lat}&cooy={lng}&coor={coor}";

            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            // Language always comes from the device here, whether or not a cookie was given.
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            // The platform text is appended directly, with no '&' added by this method.
            query += UiUtilities.GetPlatformUriParameter();

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Sends only the cookie and the push id; no platform or language is included.
        /// </summary>
        public static Uri GetConfirmPushUri(string domain, string cookie, string pushId)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/root//confirmpush/");

            var query = $"cookie={cookie}";

            query += $"&pushid={pushId}";

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Shared by both order builders and the price-info builder; it starts with the platform
        /// text, then adds addr and settings only when non-empty, and always ends with
        /// showorderid=1. Example: platform "p", address "A", empty settings give
        /// "p&amp;addr=A&amp;showorderid=1".
        /// </summary>
        public static string GetMakeOrderBaseQuery(string address, string settingsQuery, string platform)
        {
            var query = $"{platform}";

            if (!string.IsNullOrEmpty(address))
            {
                query += $"&addr={address}";
            }

            if (!string.IsNullOrEmpty(settingsQuery))
            {
                query += $"&{settingsQuery}";
            }

            query += "&showorderid=1";

            return query;
        }

        /// <summary>
        /// Single place for the order submission path, shared by the guest and registered order
        /// builders.
        /// </summary>
        static Uri GetMakeOrderBaseUri(string domain) => new Uri($"https://{domain}/makeorder//done///");

        /// <summary>
        /// Order for a user who is not logged in: the SMS code and phone number stand in for a
        /// cookie, and both are required.
        /// </summary>
        public static Uri GetMakeOrderUri(string domain, string startAddress, string finishAddress, string smscode, string phone, string settingsQuery, string platform, string deviceToken = null, IList<string> intermediateAddresses = null)
        {
            var uriBuilder = new UriBuilder(GetMakeOrderBaseUri(domain));

            var query = GetMakeOrderBaseQuery(startAddress, settingsQuery, platform);

            // The check runs after the base query is built, so an empty code throws a plain
            // Exception before any URI is returned.
            if (string.IsNullOrEmpty(smscode))
                throw new Exception("SmsCode cannot be empty");

            query += $"&smscode={smscode}";

            if (string.IsNullOrEmpty(phone))
                throw new Exception("Phone cannot be empty");

            query += $"&phone={phone}";

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            if (!string.IsNullOrEmpty(finishAddress))
            {
                query += $"&end_addr={finishAddress}";
            }

            // Reads the deep link from the session singleton; the pattern test is false when it is
            // null or not an OrderDeepLink, so 2gis=1 is sent only for an order link from that
            // client.
            if (Core.Singletone<TaxiSession>.Instance.DeepLink is OrderDeepLink deepLink && deepLink.Client == "2gis")
            {
                query += $"&2gis=1";
            }

            // Only null is skipped; an empty token still adds "&devicetoken=" with no value.
            if (deviceToken != null)
            {
                query += $"&devicetoken={deviceToken}";
            }

            // Stops are joined with commas and sent in the comment parameter, e.g. ["A", "B"]
            // becomes "&comment=A,B"; a null or empty list adds nothing.
            if (intermediateAddresses != null && intermediateAddresses.Count > 0)
            {
                var IntermediateQuery = string.Join(",", intermediateAddresses);
                query += $"&comment={IntermediateQuery}";
            }

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Order for a logged-in user; the cookie is required, and the deep link comes in as an
        /// argument rather than from the session.
        /// </summary>
        public static Uri GetMakeOrderUriRegistered(string domain, string startAddress, string finishAddress,
                                                                string cookie, string settingsQuery, string lang, string platform,
                                                                string deviceToken = null, string previousOrderId = null, OrderDeepLink deepLink = null,
                                                                bool siri = false, bool secondCar = false, IList<string> intermediateAddresses = null)
        {
            var uriBuilder = new UriBuilder(GetMakeOrderBaseUri(domain));

            // When a previous order id is given the start address is blanked, so the base query
            // leaves out addr and the server gets prevuserpoint instead.
            startAddress = string.IsNullOrEmpty(previousOrderId) ? startAddress : "";

            var query = GetMakeOrderBaseQuery(startAddress, settingsQuery, platform);

            // Throws a plain Exception on a null or empty cookie, after the base query has already
            // been built.
            if (string.IsNullOrEmpty(cookie))
                throw new Exception("Cookie cannot be empty");
            query += $"&cookie={cookie}";

            if (!string.IsNullOrEmpty(previousOrderId))
            {
                query += $"&prevuserpoint={previousOrderId}";
            }

            query += $"&lang={lang}";

            if(!string.IsNullOrEmpty(finishAddress))
            {
                query += $"&end_addr={finishAddress}";
            }

            if (deepLink != null && deepLink.Client == "2gis")
            {
                query += $"&2gis=1";
            }

            if(deviceToken != null)
            {
                query += $"&devicetoken={deviceToken}";
            }

            // Siri and second-car flags add their parameter only when true; false leaves them out
            // entirely.
            if(siri)
            {
                query += $"&siri=1";
            }

            if(secondCar)
            {
                query += $"&secondcar=1";
            }
            
            if (intermediateAddresses != null && intermediateAddresses.Count > 0)
            {
                var IntermediateQuery = string.Join(",", intermediateAddresses);
                query += $"&comment={IntermediateQuery}";
            }

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Tips are added only when positive, e.g. 20 gives "&amp;addtipsuah=20"; zero or a
        /// negative amount sends no tip parameter.
        /// </summary>
        public static Uri PayByCardUri(string domain, string currentOrderId, int tips)
        {
            string url = $"https://{domain}/taxiorder/{currentOrderId}/payios/?lang={UiUtilities.GetDeviceLanguageCode()}";
            
			if (tips > 0)
			{
				url += $"&addtipsuah={tips}";
			}

			return new Uri(url);
		}

	    public static Uri GetDriverInformationUri(string domain, string currentOrderId, string cookie, string platform, string lang)
        {
            // The order id goes into the path, and newver=1 is always sent with cookie and lang.
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{currentOrderId}/drivercoo///");

            var query = $"{platform}";

            query += $"&cookie={cookie}";

            query += $"&newver=1";

            query += $"&lang={lang}";

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// The action is always sent; money is added only when non-null, so an empty string still
        /// yields "&amp;money=".
        /// </summary>
        public static Uri GetCancelOrderUri(string domain, string orderNumber, string cookie, string action, string money)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{orderNumber}/cancelapi/");

            var query = $"&cookie={cookie}";

            query += UiUtilities.GetPlatformUriParameter();

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            query += $"&action={action}";
            if (money != null)
            {
                query += $"&money={money}";
            }

            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Cancels through the plain cancel path rather than cancelapi, with platform, cookie and
        /// device language only.
        /// </summary>
        public static Uri GetCancelPreliminaryOrderUri(string domain, string orderNumber, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{orderNumber}/cancel///");

            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";

            query += $"&cookie={cookie}";

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        public static Uri GetSendClientPositionUri(string domain, string currentOrderId, double coox, double cooy, double coor, string cookie)
        {
            // The coordinates go into path segments, not the query; ToString() here uses the
            // current culture, e.g. 50.45, 30.52 and 10 give
            // ".../sendclientcoos/50.45/30.52/10///" under a culture that writes a period.
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{currentOrderId}/sendclientcoos/{coox.ToString()}/{cooy.ToString()}/{coor.ToString()}///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        internal static Uri GetTopupUri(string domain, string phoneNumber, string cookie)
        {
            // Phone, device language and cookie are sent, with no platform parameter.
            var uriBuilder = new UriBuilder($"https://{domain}/terminals/popolnenie-v-terminalah/iosnew/");
            var query = $"phone={phoneNumber}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            query += $"&cookie={cookie}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        public static Uri GetEditUserPointUri(string domain, string cookie, string userPointId, string newName)
        {
            // Renames a saved user point: newname carries the new label and upid the point id.
            var uriBuilder = new UriBuilder($"https://{domain}/userpoints//edit/");
            var query = $"cookie={cookie}";
            query += $"&newname={newName}";
            query += $"&upid={userPointId}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        public static Uri GetTripInformationUri(string domain, string currentOrderId, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{currentOrderId}/ajaxupdateuser///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        public static Uri GetUserHistoryUri(City currentCity, string cookie)
        {
            // Takes the whole City and reads only its Domain for the host.
            var uriBuilder = new UriBuilder($"https://{currentCity.Domain}/ordershistory//iosnew/");
            var query = $"cookie={cookie}";
            query += UiUtilities.GetPlatformUriParameter();
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        internal static Uri GetRegisterUserUri(string domain, string phoneNumber, string sms)
        {
            // Sends the phone number with the code the user typed to finish SMS sign-up.
            var uriBuilder = new UriBuilder($"https://{domain}/newclient//checkcode/");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            query += $"&phone={phoneNumber}&code={sms}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        public static Uri GetRecieptUri(string domain, string currentOrderId, string cookie)
        {
            // Fetches the rate page for an order, with platform, cookie and device language.
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{currentOrderId}/rate///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        public static Uri GetStartEndAddressUri(string domain, string currentOrderId, string cookie)
        {
            // Same query as the receipt request but on the finaddr path of the order.
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{currentOrderId}/finaddr///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Rating is always sent; tips are added only when positive and options only when the list
        /// has items.
        /// </summary>
        public static Uri GetFeedbackUri(string domain, string currentOrderId, string cookie, int rating, int tips, IList<FeedbackOptionModel> options)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{currentOrderId}/saverating///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            query += $"&userrating={rating}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            if (tips > 0)
            {
                query += $"&addtipsuah={tips}";
            }

            if (options != null && options.Count > 0)
            {

                query += $"&options=";
                // Writes the option ids comma-separated with no trailing comma, e.g. ids 3, 7, 9
                // give "&options=3,7,9".
                for (int i = 0; i < options.Count; i++)
                {
                    query += i != options.Count - 1 ? $"{options[i].Id}," : $"{options[i].Id}";
                }
            }

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// The city is sent by its numeric id and the app version as given; the cookie is optional.
        /// </summary>
        internal static Uri GetServiceFeedbackUri(string domain, int id, string cookie, string text, string version)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/feedback//app/");
            var query = $"city={id}";

            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            // Regex.Escape backslash-escapes regex metacharacters and whitespace, so "a.b" is sent
            // as "a\.b", and the result is URL-encoded so '&' or '#' stay in the text. The text
            // must not be null, because Regex.Escape throws on null.
            query += $"&text={Uri.EscapeDataString(Regex.Escape(text))}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            query += $"&version={version}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        internal static Uri GetUserPointsUri(string domain, string cookie)
        {
            // Lists saved user points; the coordinate variant below differs only by the coos path
            // segment.
            var uriBuilder = new UriBuilder($"https://{domain}/userpoints//");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        internal static Uri GetUserPointWithCoordinatesUri(string domain, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/userpoints//coos/");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            query += $"&cookie={cookie}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        public static Uri GetGeneralInformationUri(string domain, double lat, double lng, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/root//curinfo/");

            // InvariantCulture keeps the decimal separator a period whatever the device locale,
            // e.g. 50.45 is always sent as "50.45".
            var query = $"coox={lat.ToString(CultureInfo.InvariantCulture)}";

            query += $"&cooy={lng.ToString(CultureInfo.InvariantCulture)}";

            query += $"&{UiUtilities.GetPlatformUriParameter()}";

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            // nocartime=1 and nototime=1 are both sent on this curinfo request; GetCarTimeUri
            // below sends only nocartime=1.
            query += $"&nocartime=1";

            query += $"&nototime=1";

            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Price information for a planned trip; it reuses the order base query, so the server sees
        /// the same addr, settings and showorderid as a real order.
        /// </summary>
        public static Uri GetGeneralInformationWithFinishUri(string domain, string cookie, string startAddress, string finishAddress, string settingsQuery)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/root//curinfo/");

            var query = $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            query += "&nocartime=1";

            query += "&nototime=1";

            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            query += $"&{GetMakeOrderBaseQuery(startAddress, settingsQuery, UiUtilities.GetPlatformUriParameter())}";

            // end_addr is always appended, so an empty finish address sends "&end_addr=" with no
            // value.
            query += $"&end_addr={finishAddress}";

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Same coordinates, platform, language and optional cookie as GetGeneralInformationUri,
        /// but on the cartime path.
        /// </summary>
        public static Uri GetCarTimeUri(string domain, double lat, double lng, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/root//cartime/");

            var query = $"coox={lat.ToString(CultureInfo.InvariantCulture)}";

            query += $"&cooy={lng.ToString(CultureInfo.InvariantCulture)}";

            query += $"&{UiUtilities.GetPlatformUriParameter()}";

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";

            query += $"&nocartime=1";
            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        public static Uri GetRadiolistUri(string domain, string radiolist)
        {
            // The radiolist path is inserted right after the domain and followed by "/", so it
            // carries its own leading slash.
            return new Uri($"https://{domain}{radiolist}/?lang={UiUtilities.GetDeviceLanguageCode()}");

        }

        public static Uri GetFeedbackOptionsUri(string domain)
        {
             return new Uri($"https://{domain}/root//feedbackoptions/?lang={UiUtilities.GetDeviceLanguageCode()}");
        }

        /// <summary>
        /// Reads the profile; the overload below with a station id saves it through saveprofile
        /// instead.
        /// </summary>
        internal static Uri GetUserProfileUri(string domain, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/getprofile///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            if(!string.IsNullOrEmpty(cookie))
                query += $"&cookie={cookie}";
            
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Same name as the read overload, picked by the third argument; radio is added only for a
        /// non-empty station id.
        /// </summary>
        internal static Uri GetUserProfileUri(string domain, string cookie, string stationId)
        {
            var uriBuilder = new UriBuilder($"https://{domain}/saveprofile///");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            if (!string.IsNullOrEmpty(cookie))
                query += $"&cookie={cookie}";
            if (!string.IsNullOrEmpty(stationId))
                query += $"&radio={stationId}";

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Looks up coordinates for an address name through the geocoder path, the reverse of
        /// GetAddressFromCoordinatesUri.
        /// </summary>
        internal static Uri GetLocationFromAddressUri(string domain, string geocoder, string name, string cookie)
        {
            var uriBuilder = new UriBuilder($"https://{domain}{geocoder}getcoobyaddr/");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" + $"&adr={name}";
            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        /// <summary>
        /// Price calculation over an ordered list of route points; the list must not be null, since
        /// its Count is read.
        /// </summary>
        internal static Uri CalculateRouteNewUri(string domain, IList<IPointOfInterest> routePoints, string settingsParams, string cookie)
        {
		    var settingsManager = SettingsManager.Instance;

            var ub = new UriBuilder($"https://{domain}/calcprice//coos/");
            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";
            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            for (int i = 0; i < routePoints.Count; i++)
            {
                // Points are numbered from 1 in list order, e.g. three points give coox1/cooy1
                // through coox3/cooy3.
                query += $"&coox{i + 1}={routePoints[i].Latitude}&cooy{i + 1}={routePoints[i].Longitude}";
            }

		    // The settings text is always added after '&', and newver=1 and json=1 are always
		    // sent.
		    query += $"&{settingsParams}&lang={UiUtilities.GetDeviceLanguageCode()}&newver=1&json=1";

            ub.Query = query;
            return ub.Uri;
        }

        /// <summary>
        /// Fuzzy address search: the typed text goes in start, and coox/cooy give the location to
        /// search near.
        /// </summary>
        public static Uri SearchUri(string domain, string geocoder, string expression, string cookie, string coox, string cooy)
        {
            var uriBuilder = new UriBuilder($"https://{domain}{geocoder}fuzzy2//");

            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";

            query += $"&start={expression}";
            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            query += $"&coox={coox}&cooy={cooy}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;

        }

	    /// <summary>
	    /// Same query as SearchUri but on the fuzzy2coos path.
	    /// </summary>
	    public static Uri SearchWithCoordinatesUri(string domain, string geocoder, string expression, string cookie, string coox, string cooy)
        {
            var uriBuilder = new UriBuilder($"https://{domain}{geocoder}fuzzy2coos//");

            var query = $"{UiUtilities.GetPlatformUriParameter()}" ?? "";

            query += $"&start={expression}";
            if (!string.IsNullOrEmpty(cookie))
            {
                query += $"&cookie={cookie}";
            }

            query += $"&coox={coox}&cooy={cooy}";
            query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
            uriBuilder.Query = query;

            return uriBuilder.Uri;
        }

        [Obsolete]
        public static string OrderSearchUri(string domain, string orderid)
	    {
		    // Returns a plain string, not a Uri, and null when either the domain or the order id
		    // is null or empty.
		    if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(orderid)) return null;
		    return $"https://{domain}/taxiorder/{orderid}/webviewsearchingnew/?lang={UiUtilities.GetDeviceLanguageCode()}{UiUtilities.GetPlatformUriParameter()}";
	    }

	    public static string OrderSearchUriMult(string domain, string orderid)
		{
			if (string.IsNullOrEmpty(domain) || string.IsNullOrEmpty(orderid)) return null;
			// hidebuttons=1 and the current app version are added for this web view.
			return $"https://{domain}/taxiorder/{orderid}/webview2019searching/?lang={UiUtilities.GetDeviceLanguageCode()}{UiUtilities.GetPlatformUriParameter()}&hidebuttons=1&ver={ApplicationVersion.Current}";
		}

		public static string OrderDriverGoingUri(string domain, string orderid)
		{
			// Only the order id is checked; a null domain still yields a string with an empty
			// host.
			if (string.IsNullOrEmpty(orderid)) return null;
			return $"https://{domain}/taxiorder/{orderid}/webview2019driver/?lang={UiUtilities.GetDeviceLanguageCode()}{UiUtilities.GetPlatformUriParameter()}&hidebuttons=1&ver={ApplicationVersion.Current}";
		}

		internal static Uri SendMessageUri(string domain, string orderId, string message)
        {
            // The message text goes into msg as given, with the platform text appended right after
            // it.
            return new Uri($"https://{domain}/taxiorder/{orderId}/msgtodriver/?msg={message}{UiUtilities.GetPlatformUriParameter()}");
        }

	    public static string OrderMakingOrderUri(string domain, string orderid)
	    {
		    if (string.IsNullOrEmpty(orderid)) return null;
		    // Unlike the other web-view builders, this one sends no platform parameter.
		    return $"https://{domain}/taxiorder/{orderid}/webviewmakingordernew/?lang={UiUtilities.GetDeviceLanguageCode()}";
	    }

	    public static Uri GetPinnedAddressFromCoordinatesUri(string currentCityDomain, string currentCityGeocoder, string latitude, string longitude, string accuracy, string cookie)
	    {
		    // Coordinates and accuracy are passed as caller-formatted strings and sent as coox,
		    // cooy and coor.
		    var uriBuilder = new UriBuilder($"https://{currentCityDomain}{currentCityGeocoder}clientcoo/");

		    var query = $"{UiUtilities.GetPlatformUriParameter()}" + $"&coox={latitude}&cooy={longitude}&coor={accuracy}";

		    if (!string.IsNullOrEmpty(cookie))
			    query += $"&cookie={cookie}";

		    query += $"&lang={UiUtilities.GetDeviceLanguageCode()}";
		    uriBuilder.Query = query;

		    return uriBuilder.Uri;
	    }

	    public static Uri GetDeliveryUri(string domain, string baseUrl, string cookie, string coox, string cooy, string restaurantId, string restaurantUrl)
	    {
		    var uriBuilder = new UriBuilder($"https://{domain}{baseUrl}");
		    // Platform, coordinates, app version and language are always sent; restaurant and
		    // cookie values follow only when non-null.
		    var query = $"{UiUtilities.GetPlatformUriParameter()}" + $"&coox={coox}&cooy={cooy}" + $"&ver={ApplicationVersion.Current}" + $"&lang={UiUtilities.GetDeviceLanguageCode()}";

		    if(restaurantId != null)
			    query += $"&rshow={restaurantId}";

		    if(restaurantUrl != null)
			    query += $"&rurl={restaurantUrl}";

		    if (cookie != null)
			    query += $"&cookie={cookie}";

			uriBuilder.Query = query;

		    return uriBuilder.Uri;
	    }

		public static Uri GetTariffsUri(string domain)
		{
			// Tariff page request; only the device language is sent.
			var ub = new UriBuilder($"https://{domain}/calcprice//webview2019/");
			var query = $"lang={UiUtilities.GetDeviceLanguageCode()}";

			ub.Query = query;
			return ub.Uri;
		}

	    public static Uri GetForBusinessUri(string domain)
	    {
		    // No query at all; only the domain and fixed path.
		    var ub = new UriBuilder($"https://{domain}/forbusiness/");

		    return ub.Uri;
	    }

	    public static Uri GetFamilyUri(string domain, string cookie, string lang)
	    {
		    // Cookie and lang are set straight through the object initializer; both are sent even
		    // when null or empty.
		    return new UriBuilder($"https://{domain}/family/")
		    {
			    Query = $"cookie={cookie}&lang={lang}"
		    }.Uri;
	    }

	    public static Uri GetVoiceMessageUri(string domain, string cookie, string orderId)
		{
			var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{orderId}/sendvoicemessage/");
			// The builder's path has no query, so Query reads back empty and += just sets the
			// cookie and platform text.
			uriBuilder.Query += $"cookie={cookie}{UiUtilities.GetPlatformUriParameter()}";
		    return uriBuilder.Uri;
	    }

		public static Uri GetAddRideCommentUri(string domain, string cookie, string orderId, string comment)
	    {
		    var uriBuilder = new UriBuilder($"https://{domain}/taxiorder/{orderId}/addcomment/");
		    // Comment text is placed in the text parameter as given, followed by the platform
		    // text.
		    uriBuilder.Query += $"cookie={cookie}&text={comment}{UiUtilities.GetPlatformUriParameter()}";
		    return uriBuilder.Uri;
	    }
	}
}
