/*
 * Wraps the taxi server's HTTP endpoints for the app. Most public methods build a URI with
 * TaxiQueryBuilder and fetch it by GET through GetStringAsync. They then return the raw text,
 * split it into CRLF-separated records, or deserialize it as JSON with Newtonsoft. GetStringAsync
 * is the shared path: it normalizes the URI, retries transport failures with Polly, requires a
 * success status and decodes the body as UTF-8. Voice messages and feedback photos go out as
 * multipart POSTs without retries. One HttpClient is shared by all calls, and the only other state
 * is the last reverse-geocoding URI, which GetAddressFromCoordinates uses to refuse repeats and
 * the order methods clear.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Core;
using Taxi.DeviceFeature;
using Taxi.Exceptions;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Utilities;
using Polly;
using Plugin.Media.Abstractions;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Taxi.Networking
{
    public class ApiClient : Singletone<ApiClient>
    {
        const string DefaultEncodingType = "utf-8";
     
        /// <summary>
        /// Backing field for Client; it stays null until the first request creates the client.
        /// </summary>
        internal HttpClient _client;
        /// <summary>
        /// Last URI requested by GetAddressFromCoordinates. It is compared against the next request
        /// so that an identical lookup is rejected, and MakeOrderAsync and MakeOrderAsyncRegistered
        /// reset it to null.
        /// </summary>
        Uri _previousGetAddressFromCoordinatesUri;

        /// <summary>
        /// Created on first access and then reused for every request made through the singleton
        /// instance. A request that takes longer than 20 seconds is cancelled by HttpClient and
        /// surfaces as a TaskCanceledException.
        /// </summary>
        HttpClient Client => _client ?? (_client = new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(20)
        });

        /// <summary>
        /// Common GET path for almost every endpoint here, returning the response body as a UTF-8
        /// string. It throws on transport failure after retries, on a non-success status and on
        /// cancellation.
        /// </summary>
        async Task<string> GetStringAsync(Uri uri, CancellationToken? token = null)
        {
            try
            {
                // Must run before the request so that decimal commas in coordinates reach the
                // server as dots.
                uri = FixUri(uri); //для форматирования дробных точек

                HttpResponseMessage responseMessage = null;
                // With a token, the token goes both to GetAsync and to Polly's ExecuteAsync, so
                // cancelling stops the in-flight request and any pending retry wait.
                if (token != null)
                    responseMessage = await Policy.Handle<WebException>()
                                            .Or<HttpRequestException>()
                                            .WaitAndRetryAsync(3, i => TimeSpan.FromMilliseconds(300), (ex, span) => { })
                                                   .ExecuteAsync(async arg => await Singletone<ApiClient>.Instance.Client.GetAsync(uri, HttpCompletionOption.ResponseContentRead, token.Value),
                                                       token.Value);
                else
                    responseMessage = await Policy.Handle<WebException>()
                                            .Or<HttpRequestException>()
                                            .WaitAndRetryAsync(3, i => TimeSpan.FromMilliseconds(300), (ex, span) => { })
                                                   .ExecuteAsync(async () => await Singletone<ApiClient>.Instance.Client.GetAsync(uri));

                // This check is outside the retry policy, so a 4xx or 5xx answer is not retried;
                // it throws HttpRequestException straight to the caller.
                responseMessage.EnsureSuccessStatusCode();
                var responseBytes = await responseMessage.Content.ReadAsByteArrayAsync();
                // The body is decoded as UTF-8 whatever charset the response headers declare.
                return Encoding.GetEncoding(DefaultEncodingType).GetString(responseBytes, 0, responseBytes.Length);
            }
            catch (WebException ex)
            {
                throw ex;
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts one file as multipart form data and returns the body. The part is always named
        /// "voiceMessage", whatever the file is. The URI is not passed through FixUri and there is
        /// no retry.
        /// </summary>
        protected async Task<string> SendFileAsync(Uri uri, string pathToFile, string mediaType)
        {
            // The platform-specific stream reader is resolved from the Xamarin.Forms
            // DependencyService.
            var streamGetter = DependencyService.Get<IStreamGetter>(DependencyFetchTarget.GlobalInstance);

            var multipartContent = new MultipartFormDataContent();

            // The file stream stays open until the POST has completed and the body has been read,
            // and is disposed after that.
            using (Stream stream = streamGetter.FromFile(pathToFile))
            {
                StreamContent streamContent = new StreamContent(stream);
                streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    FileName = "voiceMessage",
                    Name = "voiceMessage"
                };
                streamContent.Headers.ContentType = new MediaTypeHeaderValue(mediaType);
                multipartContent.Add(streamContent);

                HttpResponseMessage responseMessage =
                    await Singletone<ApiClient>.Instance.Client.PostAsync(uri, multipartContent);

                responseMessage.EnsureSuccessStatusCode();
                return GetAsString(responseMessage);
            }
        }

        /// <summary>
        /// Reads the body synchronously by waiting on the read task, then decodes it as UTF-8 in
        /// the same way as GetStringAsync.
        /// </summary>
        private string GetAsString(HttpResponseMessage response)
        {
            var responseBytes = response.Content.ReadAsByteArrayAsync().Result;
            return Encoding.GetEncoding(DefaultEncodingType).GetString(responseBytes, 0, responseBytes.Length);

        }
        private Uri FixUri(Uri uri) //Запятые заменяет на точки (для координат)
        {
            // The replacement covers the whole absolute URI, not only coordinate parameters. For
            // example "lat=55,75&&lng=37,61" becomes "lat=55.75&lng=37.61", and a comma in any
            // other parameter value also turns into a dot.
            return new Uri(uri.AbsoluteUri.Replace(",", ".").Replace("&&", "&"));
        }

        public async Task<string> SendVoiceMessageAsync(string domain, string cookie, string orderId, string pathToFile)
        {
            var uri = TaxiQueryBuilder.GetVoiceMessageUri(domain, cookie, orderId);
            return await SendFileAsync(uri, pathToFile, "audio/vnd.wave");

        }

        /// <summary>
        /// Never throws: any failure is turned into a string starting with "Exception was occur "
        /// followed by the exception message.
        /// </summary>
        public async Task<string> ConfirmPush(string domain, string cookie, string pushId)
        {
            try
            {
                var uri = TaxiQueryBuilder.GetConfirmPushUri(domain, cookie, pushId);

                return await GetStringAsync(uri);
            }
            catch (System.Exception e)
            {
                return "Exception was occur " + e.Message;
            }
        }

        public async Task<PromocodeResponse> SendPromocode(string domain, string cookie, string platform,
            string promocode, string lang, CancellationToken? token = null)
        {
            var uri = TaxiQueryBuilder.GetPromocodeUri(domain, cookie, platform, lang, promocode);
            var jsonResult = await GetStringAsync(uri, token);
            return JsonConvert.DeserializeObject<PromocodeResponse>(jsonResult);
        }

        public async Task<Config> GetConfig(string domain, string lang, string cookie = "")
        {
            var uri = TaxiQueryBuilder.GetConfigUri(domain, lang, cookie);
            var jsonResult = await GetStringAsync(uri);
            return JsonConvert.DeserializeObject<Config>(jsonResult);
        }

        /// <summary>
        /// The server answers with the literal text "no cookie" when the session cookie is unknown,
        /// and that answer becomes UserNotFoundException.
        /// </summary>
        [Obsolete]
        public async Task<string> GetUserStatus(string domain, string cookie, CancellationToken? token = null)
        {
            var uri = TaxiQueryBuilder.GetUserStatusUri(domain, cookie);
            var userstatus = await GetStringAsync(uri, token);
            if (string.Equals(userstatus, "no cookie"))
                throw new UserNotFoundException();
            return userstatus;
        }

        /// <summary>
        /// Expects a JSON object with a "userStatus" key. The "no cookie" check sits outside the
        /// try, so UserNotFoundException reaches the caller. Malformed JSON or a missing key is
        /// swallowed, and the method returns null in that case.
        /// </summary>
        public async Task<UserModel> GetUserStatusJson(string domain, string cookie, string platform, string lang, CancellationToken? token = null)
        {
            var uri = TaxiQueryBuilder.GetUserStatusJsonUri(domain, cookie, platform, lang);

            var jsonString = await GetStringAsync(uri, token);
            if (string.Equals(jsonString, "no cookie"))
                throw new UserNotFoundException();
            UserModel userstatus = null;
            try
            {
                var deserializeable = JsonConvert.DeserializeObject<Dictionary<string, UserModel>>(jsonString);
                userstatus = deserializeable["userStatus"];
            }
            catch (System.Exception)
            {
            }
            return userstatus;
        }

        /// <summary>
        /// Same handling as GetUserStatusJson; only the URI builder differs.
        /// </summary>
        public async Task<UserModel> GetUserStatusJson2(string domain, string cookie, string platform, string lang, CancellationToken? token = null)
        {
            var uri = TaxiQueryBuilder.GetUserStatusJson2Uri(domain, cookie, platform, lang);

            var jsonString = await GetStringAsync(uri, token);
            if (string.Equals(jsonString, "no cookie"))
                throw new UserNotFoundException();
            UserModel userstatus = null;
            try
            {
                var deserializeable = JsonConvert.DeserializeObject<Dictionary<string, UserModel>>(jsonString);
                userstatus = deserializeable["userStatus"];
            }
            catch (System.Exception)
            {
            }
            return userstatus;
        }

        /// <summary>
        /// Same handling as GetUserStatusJson; only the URI builder differs.
        /// </summary>
        public async Task<UserModel> GetUserStatusJson3(string domain, string cookie, string platform, string lang, CancellationToken? token = null)
        {
            var uri = TaxiQueryBuilder.GetUserStatusJson3Uri(domain, cookie, platform, lang);

            var jsonString = await GetStringAsync(uri, token);
            if (string.Equals(jsonString, "no cookie"))
                throw new UserNotFoundException();
            UserModel userstatus = null;
            try
            {
                var deserializeable = JsonConvert.DeserializeObject<Dictionary<string, UserModel>>(jsonString);
                userstatus = deserializeable["userStatus"];
            }
            catch (System.Exception)
            {
            }
            return userstatus;
        }

        public async Task SendRegisterViaSms(string domain, string phoneNumber)
        {
            Uri uri = TaxiQueryBuilder.GetRegisterViaSmsUri(domain, phoneNumber);
            await GetStringAsync(uri);
        }

        public async Task SendRegisterViaPhoneCall(string domain, string phoneNumber)
        {
            Uri uri = TaxiQueryBuilder.GetRegisterViaPhoneCallUri(domain, phoneNumber);
            await GetStringAsync(uri);
        }

        public async Task<string> SendRegisterViaTelegram(string domain, string phoneNumber)
        {
            Uri uri = TaxiQueryBuilder.GetRegisterViaTelegramUri(domain, phoneNumber);
            return await GetStringAsync(uri);
        }

        public async Task<string> CheckUserVerificationByPhoneCall(string domain, string phoneNumber)
        {
            Uri uri = TaxiQueryBuilder.GetCheckUserVerificationByPhoneCallUri(domain, phoneNumber);
            return await GetStringAsync(uri);
        }

        public async Task EditUserPoint(string domain, string cookie, string userPointId, string newName)
        {
            Uri uri = TaxiQueryBuilder.GetEditUserPointUri(domain, cookie, userPointId, newName);
            await GetStringAsync(uri);
        }

        /// <summary>
        /// Places an order for a user who is not registered and returns the session cookie
        /// extracted from the reply.
        /// </summary>
        public async Task<string> MakeOrderAsync(string baseAddress, string startAddress, string finishAddress, string smsCode, string phone, string settingsQuery, string platform, string deviceToken = null, IList<string> intermediateAddresses = null)
        {
            // Clearing the last geocoding URI lets the next reverse-geocode for the same
            // coordinates go through after an order.
            _previousGetAddressFromCoordinatesUri = null;
            Uri uri = TaxiQueryBuilder.GetMakeOrderUri(baseAddress, startAddress, finishAddress, smsCode, phone, settingsQuery, platform, deviceToken, intermediateAddresses);
            var cookieAsString = await GetStringAsync(uri);

            // The server replies "-1" when the SMS code is not accepted.
            if (cookieAsString == "-1")
                throw new CodeNotFoundException();

            return CookieUtilities.GetCookieFromString(cookieAsString);
        }

        /// <summary>
        /// Places an order with an existing session cookie and returns the server's reply unparsed.
        /// Like MakeOrderAsync, it clears the last geocoding URI first.
        /// </summary>
        public async Task<string> MakeOrderAsyncRegistered(string baseAddress, string startAddress, string finishAddress, string cookie, string settingsQuery, string lang, string platform, string deviceToken = null, string previousOrderId = null, OrderDeepLink deepLink = null, bool siri = false, bool secondCar = false, IList<string> intermediateAddresses = null)
        {
            _previousGetAddressFromCoordinatesUri = null;
            Uri uri = TaxiQueryBuilder.GetMakeOrderUriRegistered(baseAddress, startAddress, finishAddress, cookie, settingsQuery, lang, platform, deviceToken, previousOrderId, deepLink, siri, secondCar, intermediateAddresses);
            return await GetStringAsync(uri);
        }

        /// <summary>
        /// Reverse-geocodes a point. The caller gets the address text, an empty string on any
        /// failure, or a SimilarUriException when the URI equals the previous one.
        /// </summary>
        public async Task<string> GetAddressFromCoordinates(string domain, string geocoder, string lat, string lng, string coor, string cookie = null, CancellationToken? token = null)
        {
            try
            {
                Uri uri = TaxiQueryBuilder.GetAddressFromCoordinatesUri(domain, geocoder, lat, lng, coor, cookie);
                // Uri equality compares the full URI, so the same coordinates, geocoder and cookie
                // count as a repeat.
                if (uri == _previousGetAddressFromCoordinatesUri)
                    throw new SimilarUriException();
                // The URI is stored before the request is sent, so a repeat is refused even if
                // this request fails. It stays refused until different coordinates are asked for
                // or an order clears the field.
                _previousGetAddressFromCoordinatesUri = uri;
                var address = await GetStringAsync(uri, token);
                // A blank reply or the server's fixed settings message counts as "not found". The
                // AddressNotFoundException it raises is caught by the general handler below, so
                // the caller receives "".
                if (string.IsNullOrWhiteSpace(address) ||
                    address.Length == 0 ||
                    address.Equals("Смените город в настройках"))
                    throw new AddressNotFoundException();
                return address;
            }
            catch (SimilarUriException)
            {
                // Only this exception reaches the caller; every other failure becomes an empty
                // string.
                throw;
            }
            catch (TaskCanceledException)
            {
                return "";
            }
            catch (WebException)
            {
                return "";
            }
            catch (IOException)
            {
                return "";
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// The server's JSON reply is mapped onto CancelOrderResponse, and the optional money value
        /// is passed on to the URI builder.
        /// </summary>
        public async Task<CancelOrderResponse> CancelOrderAsync(string domain, string orderNumber, string cookie, string action, string money = null)
        {
            Uri uri = TaxiQueryBuilder.GetCancelOrderUri(domain, orderNumber, cookie, action, money);
            var answer = await GetStringAsync(uri);
            return JsonConvert.DeserializeObject<CancelOrderResponse>(answer);
        }

        /// <summary>
        /// Returns true unless the server replies exactly "Not cancelled", which throws
        /// OrderNotCancelledException. Transport errors propagate from GetStringAsync.
        /// </summary>
        public async Task<bool> CancelPreliminaryOrderAsync(string domain, string orderNumber, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetCancelPreliminaryOrderUri(domain, orderNumber, cookie);
            var cancelResult = await GetStringAsync(uri);
            if (cancelResult.Equals("Not cancelled"))
                throw new OrderNotCancelledException();
            return true;
        }

        public async Task<string> SendClientPosition(string domain, string currentOrderId, double coox, double cooy, double coor, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetSendClientPositionUri(domain, currentOrderId, coox, cooy, coor, cookie);
            return await GetStringAsync(uri);
        }

        public async Task<TripInfo> GetTripInformationAsync(string domain, string currentOrderId, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetTripInformationUri(domain, currentOrderId, cookie);
            string content = await GetStringAsync(uri);
            return new TripInfo(content);
        }

        /// <summary>
        /// Only builds the top-up URI for the city's domain; no request is made here.
        /// </summary>
        internal Uri GetTopupUri(City currentCity, string phoneNumber, string cookie)
        {
            return TaxiQueryBuilder.GetTopupUri(currentCity.Domain, phoneNumber, cookie);
        }

        /// <summary>
        /// Needs two sequential requests: the receipt itself and then the start and end addresses.
        /// ReceiptInfo parses both bodies joined by CRLF.
        /// </summary>
        public async Task<ReceiptInfo> GetRecieptAsync(string domain, string currentOrderId, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetRecieptUri(domain, currentOrderId, cookie);
            string content = await GetStringAsync(uri);

            Uri startEndAddressUri = TaxiQueryBuilder.GetStartEndAddressUri(domain, currentOrderId, cookie);
            var startEndAddressAsString = await GetStringAsync(startEndAddressUri);

            content += "\r\n" + startEndAddressAsString;

            return new ReceiptInfo(content);
        }

        public async Task<string> RegisterUser(string domain, string phoneNumber, string sms)
        {
            Uri uri = TaxiQueryBuilder.GetRegisterUserUri(domain, phoneNumber, sms);

            return await GetStringAsync(uri);
        }

        public async Task SendFeedbackAsync(string domain, string currentOrderId, string cookie, int rating, int tips, IList<FeedbackOptionModel> options)
        {
            Uri uri = TaxiQueryBuilder.GetFeedbackUri(domain, currentOrderId, cookie, rating, tips, options);
            await GetStringAsync(uri);
        }

        public async Task<string> GetRadioListAsync(City city)
        {
            Uri uri = TaxiQueryBuilder.GetRadiolistUri(city.Domain, city.Radiolist);
            return await GetStringAsync(uri);
        }

        public async Task<string> GetFeedbackOptionsListAsync(City city)
        {
            Uri uri = TaxiQueryBuilder.GetFeedbackOptionsUri(city.Domain);
            return await GetStringAsync(uri);
        }

        /// <summary>
        /// Builds the history URI only; no request is made.
        /// </summary>
        public Uri GetUserHistory(City currentCity, string cookie)
        {
            return TaxiQueryBuilder.GetUserHistoryUri(currentCity, cookie);
        }

        internal async Task<string> GetGeneralInformation(City currentCity, double lat, double lng, string cookie = null, CancellationToken? token = null)
        {
            Uri uri = TaxiQueryBuilder.GetGeneralInformationUri(currentCity.Domain, lat, lng, cookie);
            return await GetStringAsync(uri, token);
        }

        internal async Task<string> GetGeneralInformationWithFinishAddress(City currentCity, string startAddress, string finishAddress, string settingsQuery, string cookie = null, CancellationToken? token = null)
        {
            Uri uri = TaxiQueryBuilder.GetGeneralInformationWithFinishUri(currentCity.Domain, cookie, startAddress, finishAddress, settingsQuery);
            return await GetStringAsync(uri, token);
        }

        internal async Task<string> GetCarTime(string domain, double lat, double lng, string cookie = null, CancellationToken? token = null)
        {
            Uri uri = TaxiQueryBuilder.GetCarTimeUri(domain, lat, lng, cookie);
            return await GetStringAsync(uri, token);
        }

        /// <summary>
        /// The reply is a CRLF-separated list of name and id pairs, and the lines are expected to
        /// come in complete pairs. For example "Home\r\n12\r\nWork\r\n15" yields Home/12 and
        /// Work/15.
        /// </summary>
        public async Task<List<UserPoint>> GetUserPointsAsync(City currentCity, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetUserPointsUri(currentCity.Domain, cookie);
            string resultString = await GetStringAsync(uri);
            string[] splittedResult = resultString.Split(new[] { "\r\n" }, StringSplitOptions.None);
            List<UserPoint> list = new List<UserPoint>();
            // Splitting an empty string still gives one element, so the IsNullOrEmpty test is what
            // turns an empty reply into an empty list.
            if (splittedResult.Count() > 0 && !String.IsNullOrEmpty(resultString))
            {
                for (int i = 0; i < splittedResult.Count(); i += 2)
                {
                    list.Add(new UserPoint
                    {
                        Id = splittedResult[i + 1],
                        Name = splittedResult[i]
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// Same layout as GetUserPointsAsync, but with four lines per point: name, id, latitude and
        /// longitude.
        /// </summary>
        public async Task<List<UserPoint>> GetUserPointsWithCoordinatesAsync(City currentCity, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetUserPointWithCoordinatesUri(currentCity.Domain, cookie);
            string resultString = await GetStringAsync(uri);
            string[] splittedResult = resultString.Split(new[] { "\r\n" }, StringSplitOptions.None);
            List<UserPoint> list = new List<UserPoint>();
            if (splittedResult.Count() > 0 && !String.IsNullOrEmpty(resultString))
            {
                for (int i = 0; i < splittedResult.Count(); i += 4)
                {
                    list.Add(new UserPoint
                    {
                        Name = splittedResult[i] ,
                        Id = splittedResult[i+1],
                        Latitude = splittedResult[i+2],
                        Longitude = splittedResult[i+3]
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// The text and version travel in the query string, and the photos go in the multipart
        /// body. Each photo part is named after its file name without the extension, with the full
        /// file name as the filename. Disposing the form data after the POST also disposes the
        /// photo stream contents.
        /// </summary>
        internal async Task SendServiceFeedbackNewAsync(string domain, int cityId, string cookie, string text, string version, IList<MediaFile> photos = null)
        {
            var targetUri = TaxiQueryBuilder.GetServiceFeedbackUri(domain, cityId, cookie, text, version);

            using (var formData = new MultipartFormDataContent())
            {
                if (photos != null)
                {
                    foreach (var photo in photos)
                    {
                        formData.Add(new StreamContent(photo.GetStream()), Path.GetFileNameWithoutExtension(photo.Path), Path.GetFileName(photo.Path));
                    }
                }
                var result = await Singletone<ApiClient>.Instance.Client.PostAsync(targetUri, formData);
                result.EnsureSuccessStatusCode();
            }
        }

        internal async Task SendServiceFeedbackAsync(City currentCity, string cookie, string text, string version)
        {
            Uri uri = TaxiQueryBuilder.GetServiceFeedbackUri(currentCity.Domain, currentCity.Id, cookie, text, version);
            await GetStringAsync(uri);
        }

        internal async Task<string> GetUserProfile(string domain, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetUserProfileUri(domain, cookie);
            return await GetStringAsync(uri);
        }

        internal async Task SaveUserProfile(string domain, string cookie, string stationId)
        {
            Uri uri = TaxiQueryBuilder.GetUserProfileUri(domain, cookie, stationId);
            await GetStringAsync(uri);
        }

        internal async Task<string> GetLocationFromAddress(string domain, string geocoder, string name, string cookie)
        {
            Uri uri = TaxiQueryBuilder.GetLocationFromAddressUri(domain, geocoder, name, cookie);
            return await GetStringAsync(uri);
        }

        internal async Task<PriceResponse> CalculateRouteNew(string domain, IList<IPointOfInterest> routePoints, string settingsParams, string cookie)
        {
            Uri uri = TaxiQueryBuilder.CalculateRouteNewUri(domain, routePoints, settingsParams, cookie);

            var result = await GetStringAsync(uri);
            return JsonConvert.DeserializeObject<PriceResponse>(result);
        }

        /// <summary>
        /// Pairs of lines give a name and the value stored in ShouldReturn. The loop bound of
        /// Count()-1 drops a final lone element, such as the empty one after a trailing CRLF. For
        /// example "A\r\nx\r\nB\r\ny\r\n" splits into 5 elements and yields 2 results, at i=0 and
        /// i=2.
        /// </summary>
        public async Task<List<SearchPoint>> SearchAsync(string domain, string geocoder, string expression, string cookie, string coox, string cooy)
        {
            Uri uri = TaxiQueryBuilder.SearchUri(domain, geocoder, expression, cookie, coox, cooy);
            var result = await GetStringAsync(uri);
            string[] splittedResult = result.Split(new[] { "\r\n" }, StringSplitOptions.None);
            List<SearchPoint> list = new List<SearchPoint>();
            for (int i = 0; i < splittedResult.Count() - 1; i += 2)
            {
                list.Add(new SearchPoint
                {
                    ShouldReturn = splittedResult[i + 1],
                    Name = splittedResult[i]
                });
            }
            return list;
        }

        /// <summary>
        /// Groups of four lines: name, ShouldReturn, latitude and longitude. With
        /// "A\r\n1\r\n55.7\r\n37.6\r\n" there are 5 elements, i=0 gives one result, and i=4 fails
        /// the bound of 4.
        /// </summary>
        public async Task<List<SearchPoint>> SearchWithCoordinatesAsync(string domain, string geocoder, string expression, string cookie, string coox, string cooy, CancellationToken? token = null)
        {
            Uri uri = TaxiQueryBuilder.SearchWithCoordinatesUri(domain, geocoder, expression, cookie, coox, cooy);
            var result = await GetStringAsync(uri, token);
            string[] splittedResult = result.Split(new[] { "\r\n" }, StringSplitOptions.None);
            List<SearchPoint> list = new List<SearchPoint>();
            for (int i = 0; i < splittedResult.Count() - 1; i += 4)
            {
                list.Add(new SearchPoint
                {
                    Name = splittedResult[i],
                    ShouldReturn = splittedResult[i + 1],
                    Latitude = splittedResult[i + 2],
                    Longitude = splittedResult[i + 3]
                });
            }
            return list;
        }

        /// <summary>
        /// Calls HttpClient.GetStringAsync directly, which bypasses FixUri and the retry policy. A
        /// non-success status throws HttpRequestException, and the result of the "Ok" comparison is
        /// not returned.
        /// </summary>
        public async Task SendMessageToDriver(string domain, string orderId, string message)
        {
            Uri uri = TaxiQueryBuilder.SendMessageUri(domain, orderId, message);
            var sent = await Singletone<ApiClient>.Instance.Client.GetStringAsync(uri) == "Ok";
        }

        public async Task<string> AddRideComment(string domain, string cookie, string orderId, string comment)
        {
            Uri uri = TaxiQueryBuilder.GetAddRideCommentUri(domain, cookie, orderId, comment);
            return await GetStringAsync(uri);
        }

        /// <summary>
        /// Like GetAddressFromCoordinates, but it does not check for repeat URIs, and it returns an
        /// AddressWithPositionModel parsed from the reply. Any failure gives an empty model instead
        /// of an exception.
        /// </summary>
        public async Task<AddressWithPositionModel> GetPinnedAddressFromCoordinates(string currentCityDomain,
            string currentCityGeocoder,
            string latitude,
            string longitude,
            string accuracy,
            string cookie,
            CancellationToken? token = null)
        {
            try
            {
                Uri uri = TaxiQueryBuilder.GetPinnedAddressFromCoordinatesUri(currentCityDomain,
                    currentCityGeocoder,
                    latitude,
                    longitude,
                    accuracy,
                    cookie);

                var address = await GetStringAsync(uri, token);
                if (string.IsNullOrWhiteSpace(address) ||
                    address.Length == 0 ||
                    address.Equals("Смените город в настройках"))
                    throw new AddressNotFoundException();

                var modelWithPosition = new AddressWithPositionModel(address);
                // Accuracy is copied only when the returned coordinates match the requested ones
                // as exact strings, so "55.75" and "55.750" do not match.
                if (modelWithPosition.Latitude == latitude && modelWithPosition.Longitude == longitude)
                {
                    modelWithPosition.Accuracy = accuracy;
                }
                
                return modelWithPosition;
            }
            catch (SimilarUriException)
            {
                throw;
            }
            catch (TaskCanceledException)
            {
                return new AddressWithPositionModel();
            }
            catch (WebException)
            {
                return new AddressWithPositionModel();
            }
            catch (IOException)
            {
                return new AddressWithPositionModel();
            }
            catch (System.Exception)
            {
                return new AddressWithPositionModel();
            }
        }
    }
}
