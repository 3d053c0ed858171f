using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Exceptions;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Utilities;
using Xamarin.Forms;

namespace Taxi.Networking
{
    public class TaxiClient : Core.Singletone<TaxiClient>
    {
        const string DefaultDomain = "taxi-service.example";
        const string FallbackDomain = "taxi-backup.example";

        private readonly TaxiSession _session;
        private readonly UserDataManager _dataManager;
        private readonly SettingsManager _settings;
        private readonly IAnalytics _analytics;

        public TaxiClient() : this(null, null, null, null)
        {
        }

        public TaxiClient(TaxiSession userSession = null,
            UserDataManager dataManager = null,
            SettingsManager settings = null,
            IAnalytics analytics = null
            )
        {
            // Any argument left null falls back to the shared singleton, so the parameterless
            // constructor and partial injection both give a fully wired client.
            _session = userSession ?? Core.Singletone<TaxiSession>.Instance;
            _dataManager = dataManager ?? Core.Singletone<UserDataManager>.Instance;
            _settings = settings ?? SettingsManager.Instance;
            _analytics = analytics ?? DependencyService.Get<IAnalytics>();
        }
        //===========
        //Register
        //===========
        public async Task SendRegisterViaSms(string phoneNumber)
        {
            await Core.Singletone<ApiClient>.Instance.SendRegisterViaSms(_session.Domain, phoneNumber);
        }
        public async Task SendRegisterViaTelegram(string phoneNumber)
        {
            var telegramResult = await Core.Singletone<ApiClient>.Instance.SendRegisterViaTelegram(_session.Domain, phoneNumber);
            // The server answers "Ok" on success. "-1" and "-2" map to typed exceptions the caller
            // can catch, and any other answer throws a generic exception.
            if (telegramResult != "Ok")
            {
                switch (telegramResult)
                {
                    case "-1":
                        throw new UserNotFoundException();
                    case "-2":
                        throw new IncorrectPhoneNumberException();
                    default:
                        throw new System.Exception("Unknown response");
                }
            }
        }

        public async Task<string> RegisterWithVerificationCode(string phoneNumber, string sms)
        {
            return await Core.Singletone<ApiClient>.Instance.RegisterUser(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, phoneNumber, sms);
        }

        //===========
        //End
        //===========
        #region Register Via Call 

        public async Task SendRegisterViaPhoneCall(string phoneNumber)
        {
            await Core.Singletone<ApiClient>.Instance.SendRegisterViaPhoneCall(_session.Domain, phoneNumber);
        }

        /// <summary>
        /// Проверяет код, который ввёл пользователь. если пришёл вернёт код пользователя.
        /// </summary>
        /// <param name="phoneNumber">Телефон</param>
        public async Task<string> CheckUserVerificationByPhoneCall(string phoneNumber)
        {
            return await Core.Singletone<ApiClient>.Instance.CheckUserVerificationByPhoneCall(_session.Domain, phoneNumber);
        }

        #endregion Register Via Call  

        public async Task<string> MakeOrderAsync(string startAddress, string finishAddress, string favId = null, bool secondCar = false, IList<string> intermediateAddresses = null)
        {
            // Both addresses are regex-escaped before being sent. Blank or whitespace-only input
            // becomes an empty string rather than null.
            var start = string.IsNullOrWhiteSpace(startAddress) ? string.Empty : System.Text.RegularExpressions.Regex.Escape(startAddress);
            var finish = string.IsNullOrWhiteSpace(finishAddress) ? string.Empty : System.Text.RegularExpressions.Regex.Escape(finishAddress);

            var domain = _session.Domain;
            // The order's domain is recorded before the request so that ConfirmPush later reaches
            // the same server, even if the session's domain changes meanwhile.
            _dataManager.CurrentOrderDomain = domain;

            var lang = UiUtilities.GetDeviceLanguageCode();
            var platform = UiUtilities.GetPlatformUriParameter();
            var deepLink = _session.DeepLink as OrderDeepLink;
             // "-1" is sent in place of a device token when notifications are off, so the server
             // does not target a device that will not show pushes.
             var deviceToken = "-1";
            if (await DependencyService.Get<INotificationSettingsProvider>().IsNotificationsEnabled() == true)
            {
                deviceToken = _dataManager.DeviceToken;
            }

            var cookie = _dataManager.Cookie;
            var response = await Core.Singletone<ApiClient>.Instance.MakeOrderAsyncRegistered(domain, start, finish, cookie, _settings.Query(), lang, platform, deviceToken, favId, deepLink, false, secondCar, intermediateAddresses);

            // For corporate clients the corporate-trip flag is cleared after each order, so the
            // next order starts as a personal one.
            if (_session.UserModel.CorpClientStatus == CorpClientStatus.Yes)
            {
                _dataManager.CorporateTrip = false;
            }
            // Trip settings are reset only after the order call returns. If the request throws,
            // the user's chosen options are kept for a retry.
            _settings.ResetTripSettings();

            _analytics.TrackEvent("pxkdhs");
            return response;
        }

        /// <summary>
        /// Used before the user holds a cookie: the phone number and SMS code go with the order
        /// itself. The domain comes from CurrentCity rather than _session.Domain.
        /// </summary>
        public async Task<string> RegisterAndMakerOrderAsync(string startAddress, string finishAddress, string phone, string smscode, string deviceToken = "-1", IList<string> intermediateAddresses = null)
        {
            var start = string.IsNullOrWhiteSpace(startAddress) ? string.Empty : System.Text.RegularExpressions.Regex.Escape(startAddress);
            var finish = string.IsNullOrWhiteSpace(finishAddress) ? string.Empty : System.Text.RegularExpressions.Regex.Escape(finishAddress);
            var query = _settings.Query();

            var domain = Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain;
            // Same rule as in MakeOrderAsync: store the order domain so that push confirmation
            // goes to the server that took the order.
            Core.Singletone<UserDataManager>.Instance.CurrentOrderDomain = domain;
            var platform = UiUtilities.GetPlatformUriParameter();
            var response = await Core.Singletone<ApiClient>.Instance.MakeOrderAsync(domain, start, finish, smscode, phone, query, platform, deviceToken, intermediateAddresses);

            _settings.ResetTripSettings();

            _analytics.TrackEvent("pxkdhs");
            return response;
        }

        /// <summary>
        /// "ask" only queries the cancellation terms. ConfirmOrderCancellation sends "cancel" with
        /// the amount the user accepted.
        /// </summary>
        public async Task<CancelOrderResponse> AskForOrderCancellation(string orderId)
        {
            var domain = _session.CurrentCity.Domain;
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            return await Core.Singletone<ApiClient>.Instance.CancelOrderAsync(domain, orderId, cookie, "ask");
        }

        public async Task<CancelOrderResponse> ConfirmOrderCancellation(string orderId, int money)
        {
            var domain = _session.CurrentCity.Domain;
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            // The amount is formatted through CultureHelper so it does not depend on the device's
            // number format.
            return await Core.Singletone<ApiClient>.Instance.CancelOrderAsync(domain, orderId, cookie, "cancel", CultureHelper.IntToString(money));
        }

        public async Task CancelPreliminaryOrder()
        {
            var domain = _session.CurrentCity.Domain;
            var id = _session.UserModel.PreorderId;
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            await Core.Singletone<ApiClient>.Instance.CancelPreliminaryOrderAsync(domain, id, cookie);
        }

        internal Uri GetTopupUri(string cookie)
        {
            return Core.Singletone<ApiClient>.Instance.GetTopupUri(Core.Singletone<TaxiSession>.Instance.CurrentCity, Core.Singletone<TaxiSession>.Instance.UserModel?.PhoneNumber, cookie);
        }

        /// <summary>
        /// This method never throws. Every failure yields null, and only a missing user also clears
        /// the cookie.
        /// </summary>
        public async Task<UserModel> GetUserModelAsync(CancellationToken? token = default)
        {
            var cookie = _dataManager.Cookie;
            try
            {
                var platform = UiUtilities.GetPlatformUriParameter();
                var lang = UiUtilities.GetDeviceLanguageCode();
                var userModel = await Core.Singletone<ApiClient>.Instance.GetUserStatusJson3(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, cookie, platform, lang, token);
                // Availability is refreshed on every call, but the initial corporate-trip choice
                // is taken from the server only once. After that the user's own toggle is kept.
                _dataManager.IsCorporateTripAwailable = userModel.CorpClientStatus != CorpClientStatus.No;
                if (!_dataManager.IsCorporateTripAlreadyInitialized)
                {
                    _dataManager.CorporateTrip = userModel.CorpClientStatus == CorpClientStatus.Checked;
                    _dataManager.IsCorporateTripAlreadyInitialized = true;
                }
                return userModel;

            }
            catch (UserNotFoundException)
            {
                // The server no longer knows this session, so the stored cookie is dropped and the
                // next sign-in starts fresh. Network errors keep the cookie.
                Core.Singletone<UserDataManager>.Instance.Cookie = string.Empty;
                return null;
            }
            catch (WebException)
            {
                return null;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public async Task<string> ConfirmPush(string pushId)
        {
            // Uses the domain saved when the order was placed, not the current session domain.
            var domain = Core.Singletone<UserDataManager>.Instance.CurrentOrderDomain;
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            return await Core.Singletone<ApiClient>.Instance.ConfirmPush(domain, cookie, pushId);
        }

        public async Task<string> SendClientPosition(double coox, double cooy, double coor, string cookie)
        {
            return await Core.Singletone<ApiClient>.Instance.SendClientPosition(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, Core.Singletone<TaxiSession>.Instance.UserModel.CurrentOrderId, coox, cooy, coor, cookie);
        }

        public async Task<TripInfo> GetTripInformation(string cookie)
        {
            return await Core.Singletone<ApiClient>.Instance.GetTripInformationAsync(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, Core.Singletone<TaxiSession>.Instance.UserModel.CurrentOrderId, cookie);
        }

        public async Task<ReceiptInfo> GetReceipt(string cookie, string orderId)
        {
            return await Core.Singletone<ApiClient>.Instance.GetRecieptAsync(_session.Domain, orderId, cookie);
        }

        public async Task SendFeedback(int rating, int tips, IList<FeedbackOptionModel> options)
        {
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            var domain = Core.Singletone<TaxiSession>.Instance.Domain;
            var orderId = Core.Singletone<TaxiSession>.Instance.UserModel.CurrentOrderId;
            await Core.Singletone<ApiClient>.Instance.SendFeedbackAsync(domain, orderId, cookie, rating, tips, options);
        }

        public async Task EditUserPoint(string userPointId, string newName)
        {
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            // Saved places are always edited on DefaultDomain, whatever city is selected.
            await Core.Singletone<ApiClient>.Instance.EditUserPoint(DefaultDomain, cookie, userPointId, newName);
        }

        public async Task<List<RadioModel>> GetRadioListAsync()
        {
            var rawResponse = await Core.Singletone<ApiClient>.Instance.GetRadioListAsync(Core.Singletone<TaxiSession>.Instance.CurrentCity);
            // The response is read as line pairs: an even line followed by an odd line makes one
            // model. A trailing unpaired line is ignored; for example, 5 lines give 2 radios. An
            // empty response gives an empty list.
            var answersSplitted = rawResponse.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            var result = new List<RadioModel>();
            for (var i = 1; i < answersSplitted.Count(); i += 2)
            {
                result.Add(new RadioModel(answersSplitted[i - 1], answersSplitted[i]));
            }
            return result;
        }

        public async Task<List<FeedbackOptionModel>> GetFeedbackOptionsListAsync()
        {
            var rawResponse = await Core.Singletone<ApiClient>.Instance.GetFeedbackOptionsListAsync(Core.Singletone<TaxiSession>.Instance.CurrentCity);
            // Same pair layout as the radio list: each option takes two consecutive lines, and an
            // odd last line is dropped.
            var answersSplitted = rawResponse.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            var result = new List<FeedbackOptionModel>();
            for (var i = 1; i < answersSplitted.Count(); i += 2)
            {
                result.Add(new FeedbackOptionModel(answersSplitted[i - 1], answersSplitted[i]));
            }
            return result;
        }

        public WebViewSource GetUserHistory(string cookie)
        {
            return Core.Singletone<ApiClient>.Instance.GetUserHistory(Core.Singletone<TaxiSession>.Instance.CurrentCity, cookie);
        }

        public async Task<string> GetGeneralInformation(double lat, double lng, CancellationToken? token = default)
        {
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            var city = _session.CurrentCity;
            var finishAddress = _session.FinishLocationName;

            // Without a finish address only the pickup coordinates are sent. With one, the named
            // start and finish plus the trip settings query are sent instead, and lat/lng are not
            // used.
            if (string.IsNullOrEmpty(finishAddress))
            {
                return await Core.Singletone<ApiClient>.Instance.GetGeneralInformation(city, lat, lng, cookie, token);
            }
            else
            {
                var startAddress = _session.LocationName;
                var query = _settings.Query();
                return await Core.Singletone<ApiClient>.Instance.GetGeneralInformationWithFinishAddress(city, startAddress, finishAddress, query, cookie, token);
            }
        }

        public async Task<string> GetCarTime(double lat, double lng, CancellationToken? token = default)
        {
            var domain = _session.Domain;
            var cookie = _dataManager.Cookie;
            string carTime = await Core.Singletone<ApiClient>.Instance.GetCarTime(domain, lat, lng, cookie, token);
            // The server reply is trimmed because it may carry trailing whitespace or line breaks.
            return carTime.Trim();
        }

        public async Task<Config> GetConfigAsync()
        {
            var lang = UiUtilities.GetDeviceLanguageCode();
            // CurrentDomain is set before each attempt, so afterwards it names the server that
            // actually answered. Any failure on the main server moves on to the backup, and if
            // both fail the result is null.
            Core.Singletone<UserDataManager>.Instance.CurrentDomain = DefaultDomain;
            try
            {
                return await GetConfigAsync(DefaultDomain, lang, Core.Singletone<UserDataManager>.Instance.Cookie);
            }
            catch (System.Exception)
            {
                try
                {
                    Core.Singletone<UserDataManager>.Instance.CurrentDomain = FallbackDomain;
                    return await GetConfigAsync(FallbackDomain, lang, Core.Singletone<UserDataManager>.Instance.Cookie);
                }
                catch (System.Exception)
                {
                    return null;
                }
            }
        }

        async Task<Config> GetConfigAsync(string domain, string lang, string cookie)
        {
            return await Core.Singletone<ApiClient>.Instance.GetConfig(domain, lang, cookie);
        }


        public async Task<List<UserPoint>> GetUserPointsAsync(string cookie)
        {
            // Returns null, not an empty list, when no city is selected or there is no cookie, so
            // callers must handle both cases.
            if (Core.Singletone<TaxiSession>.Instance.CurrentCity == null || string.IsNullOrEmpty(cookie)) { return null; }

            return await Core.Singletone<ApiClient>.Instance.GetUserPointsAsync(Core.Singletone<TaxiSession>.Instance.CurrentCity, cookie);
        }

        public async Task<List<UserPoint>> GetUserPointsWithCoordinatesAsync(string cookie)
        {
            if (Core.Singletone<TaxiSession>.Instance.CurrentCity == null || string.IsNullOrEmpty(cookie)) { return null; }

            return await Core.Singletone<ApiClient>.Instance.GetUserPointsWithCoordinatesAsync(Core.Singletone<TaxiSession>.Instance.CurrentCity, cookie);
        }

        internal async Task SendServiceFeedback(string cookie, string text, bool isForCurrentOrder = false, IList<Plugin.Media.Abstractions.MediaFile> photos = null)
        {

            if (isForCurrentOrder)
            {
                var id = Core.Singletone<TaxiSession>.Instance.UserModel.CurrentOrderId;
                // For a current-order complaint, the order path and a newline are put in front of
                // the user's text so the message can be tied to that order.
                text = "/taxiorder/" + id + "/admin/" + Environment.NewLine + text;
            }
            var domain = Core.Singletone<TaxiSession>.Instance.Domain;
            var cityId = Core.Singletone<TaxiSession>.Instance.CurrentCity.Id;
            await Core.Singletone<ApiClient>.Instance.SendServiceFeedbackNewAsync(domain, cityId, cookie, text, ApplicationVersion.Current, photos);
        }

        internal async Task GetUserProfile(string cookie)
        {
            var rawResponse = await Core.Singletone<ApiClient>.Instance.GetUserProfile(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, cookie);
            // The profile reply is line-based and the second line holds the radio station id, so
            // at least two lines are required.
            var response = rawResponse.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            SettingsManager.Instance.RadioStationId = response[1];
        }

        internal async Task SaveProfile()
        {
            // Saving needs an authenticated session. Without a cookie it fails early with
            // NoCookiesException instead of making a request.
            if (_dataManager.IsCookieExists() == false)
                throw new NoCookiesException();

            await Core.Singletone<ApiClient>.Instance.SaveUserProfile(_session.Domain, _dataManager.Cookie, _settings.RadioStationId);
        }

        public event EventHandler<EventArgs> ManagerLocationRecived;

        public event EventHandler<EventArgs> ManagerLocationFailed;

        public async Task<Position> GetPositionFromLocationName(string name)
        {
            var cookie = _dataManager.Cookie;
            var location = string.IsNullOrEmpty(name) ? string.Empty : System.Text.RegularExpressions.Regex.Escape(name);
            // (0, 0) is returned both when the server answers "-1" and when any error occurs, so
            // callers see the same value for "not found" and for failure.
            var position = new Position(0, 0);
            try
            {
                var response = await Core.Singletone<ApiClient>.Instance.GetLocationFromAddress(_session.Domain, _session.CurrentCity.Geocoder, location, cookie);
                if (response != "-1")
                {
                    // A successful reply holds latitude on the first line and longitude on the
                    // second, parsed through CultureHelper so the decimal separator does not
                    // depend on the device.
                    var positionData = response.Split(new string[] { "\r\n" }, StringSplitOptions.None);
                    position.Latitude = CultureHelper.StringToDouble(positionData[0]);
                    position.Longitude = CultureHelper.StringToDouble(positionData[1]);
                }
            }
            catch (System.Exception)
            {
            }
            return position;
        }

        internal async Task<PriceResponse> CalculatePriceNew(IList<IPointOfInterest> routePoints)
        {
            var settings = SettingsManager.Instance;
            var cookie = _dataManager.Cookie;

            // Price calculation uses its own settings query, CalculatePriceQuery, not the order
            // query.
            return await Core.Singletone<ApiClient>.Instance.CalculateRouteNew(Core.Singletone<TaxiSession>.Instance.Domain, routePoints, settings.CalculatePriceQuery(), cookie);
        }

        public Uri PayByCardUri(int tips)
        {
            var domain = Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain;
            var orderId = Core.Singletone<TaxiSession>.Instance.UserModel.CurrentOrderId;
            return TaxiQueryBuilder.PayByCardUri(domain, orderId, tips);
        }

        PclTimer _timer;

        PclTimer Timer
        {
            get
            {
                if (_timer != null)
                    return _timer;
                // The timer is created on first access with a 5 second period. Each tick starts
                // GetUserModelAsync without awaiting it, and that call swallows its own errors.
                return _timer = new PclTimer(TimeSpan.FromSeconds(5), () =>
                {
                    GetUserModelAsync();
                });
            }
        }

        [Obsolete]
        private void StartTimer()
        {
            Timer.Start();
        }

        public async Task<List<SearchPoint>> SearchAsync(string expression, string cookie)
        {
            return await Core.Singletone<ApiClient>.Instance.SearchAsync(
                Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, 
                Core.Singletone<TaxiSession>.Instance.CurrentCity.Geocoder, 
                expression, 
                cookie, 
                SettingsManager.Instance.Coox.ToString(), 
                SettingsManager.Instance.Cooy.ToString());
        }

        public async Task<List<SearchPoint>> SearchWithCoordinatesAsync(string expression, string cookie, CancellationToken? token = default)
        {
            return await Core.Singletone<ApiClient>.Instance.SearchWithCoordinatesAsync(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain,
                Core.Singletone<TaxiSession>.Instance.CurrentCity.Geocoder, expression, cookie, 
                SettingsManager.Instance.Coox.ToString(), 
                SettingsManager.Instance.Cooy.ToString(), token);

        }

        public async Task SendMessageToDriverAsync(string message, string orderId)
        {
            await Core.Singletone<ApiClient>.Instance.SendMessageToDriver(Core.Singletone<TaxiSession>.Instance.Domain, orderId, message);
        }

        public async Task<string> AddRideCommentAsync(string orderId, string comment)
        {
            var cookie = _dataManager.Cookie;
            var domain = _session.Domain;

            return await Core.Singletone<ApiClient>.Instance.AddRideComment(domain, cookie, orderId, comment);
        }

        public async Task<string> SendVoiceMessageAsync(string orderId, string pathToFile)
        {
            var cookie = _dataManager.Cookie;
            var domain = _session.Domain;

            return await Core.Singletone<ApiClient>.Instance.SendVoiceMessageAsync(domain, cookie, orderId, pathToFile);
        }

        public async Task<PromocodeResponse> ApplyPromocode(string promocode, CancellationToken? token = default)
        {
            var cookie = Core.Singletone<UserDataManager>.Instance.Cookie;
            var domain = Core.Singletone<TaxiSession>.Instance.Domain;
            var lang = UiUtilities.GetDeviceLanguageCode();
            var platform = UiUtilities.GetPlatformUriParameter();
            return await Core.Singletone<ApiClient>.Instance.SendPromocode(
                domain,
                cookie,
                platform,
                promocode,
                lang,
                token);
        }

        public async Task<AddressWithPositionModel> GetAddressWithPositionAsync(Position position, CancellationToken? token = default)
        {
            int counter = 0;
            // At most 3 attempts are made, with a 300 ms pause after each failure. For example,
            // three failures take about 900 ms in pauses before null is returned.
            while (counter < 3)
            {
                try
                {
                    return await _session.GetAddressFromCoordinatesAsync(position, token);
                }
                catch (System.Exception)
                {
                    counter++;
                    await Task.Delay(TimeSpan.FromMilliseconds(300));
                    continue;
                }
            }
            return null;
        }
    }
}
