/*
 * Persists user settings, flags and cached server data as key/value items in an IUserDataStorage,
 * reading and writing through it on every property access instead of caching values in fields.
 * City lists and web view menu items are kept as JSON strings. The selected city and car type are
 * stored only as integer ids and resolved against a freshly deserialized city list on each read,
 * so the selected car type depends on the selected city. The async methods run this synchronous
 * storage work on the thread pool and report through a TaskCompletionSource.
 */
using System.Threading.Tasks;
using Taxi.Model;

namespace Taxi.DataAccess
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Model.ServerModel;
    using Newtonsoft.Json;

    public class UserDataManager : Core.Singletone<UserDataManager>
    {
        /// <summary>
        /// Launch-count limit shared by both onboarding checks: counts up to 5 keep onboarding
        /// enabled, and 6 or more disable it.
        /// </summary>
        private const int RequiredOnboardingLaunchesCount = 5;

        /// <summary>
        /// The only backing store: every property goes through it on each access, so no value is
        /// held in a field here.
        /// </summary>
        private readonly IUserDataStorage _dataStorage;

        /// <summary>
        /// Named storage keys; other properties pass their key strings inline. Renaming any key
        /// leaves values saved under the old string unreadable.
        /// </summary>
        private static class Keys
        {
            public const string Cities = "cities";
            public const string AppCookie = "appCookie";
            public const string DeviceToken = "deviceToken";
            public const string SelectedCityId = "selectedCityId";
            public const string SelectedCarTypeId = "selectedCarTypeId";
            public const string DeniedPermissions = "deniedPermissions";
        }

        /// <summary>
        /// Resolves the platform storage through DependencyService at construction.
        /// </summary>
        public UserDataManager()
        {
            _dataStorage = Xamarin.Forms.DependencyService.Get<IUserDataStorage>();
        }

        /// <summary>
        /// Injection point for a storage implementation; a null argument throws ArgumentException.
        /// </summary>
        public UserDataManager(IUserDataStorage dataStorage)
        {
            _dataStorage = dataStorage ?? throw new ArgumentException("Data storage can not be null");
        }   

        #region public methods
        /// <summary>
        /// Null completes at once with false. Otherwise the list is serialized and saved on a pool
        /// thread, and the task then completes with true.
        /// </summary>
        public Task<bool> SaveCitiesAsync(List<City> cities)
        {
            var tcs = new TaskCompletionSource<bool>();
            if (cities != null)
            {
                Task.Run(() => 
                {
                    Cities = cities;
                    tcs.SetResult(true);
                });
            }
            else
            {
                // The task is already complete here, so an awaiting caller continues without a
                // thread switch.
                tcs.SetResult(false);
            }

            return tcs.Task;
        }

        /// <summary>
        /// Stored as one JSON string under "WebViewMenuItems". Any failure while reading or
        /// deserializing returns an empty list. Each read builds new objects, so changes to the
        /// returned list persist only when it is assigned back.
        /// </summary>
        public List<WebViewMenuItem> WebViewMenuItems 
        { 
            get
            {
                try
                {
                    return JsonConvert.DeserializeObject<List<WebViewMenuItem>>(_dataStorage.GetItem("WebViewMenuItems"));
                }
                catch (Exception)
                {
                    return new List<WebViewMenuItem>();
                }
            }
            set
            {
                _dataStorage.SaveItem(JsonConvert.SerializeObject(value), "WebViewMenuItems");
            }
        }

        /// <summary>
        /// Deserializes the whole city list on a pool thread and completes with the first city
        /// whose Id matches, or with null when none does.
        /// </summary>
        public Task<City> GetCityById(int id)
        {
            var tcs = new TaskCompletionSource<City>();
            Task.Run(() =>
            {
                var foundCity = Cities.FirstOrDefault(city => city.Id == id);
                tcs.SetResult(foundCity);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Evaluates SelectedCity on a pool thread, which deserializes the city list and matches
        /// the stored id. The task completes with null when no city matches.
        /// </summary>
        public Task<City> GetSelectedCity()
        {
            var tcs = new TaskCompletionSource<City>();
            Task.Run(() =>
            {
                tcs.SetResult(SelectedCity);
            });

            return tcs.Task;
        }

        /// <summary>
        /// Changing city also selects that city's first car type, or null if it has none. The id
        /// must exist in Cities, because First throws otherwise, and the task then fails with that
        /// exception. Reselecting the current city keeps the car type.
        /// </summary>
        public Task<bool> SelectCity(int id)
        {
            var tcs = new TaskCompletionSource<bool>();
            Task.Run(() =>
            {
                try
                {
                    var cities = Cities;

                    // With no selection the left side is null, which never equals an int, so a
                    // first selection always takes this branch.
                    if (SelectedCity?.Id != id)
                    {
                        var newCity = cities.First(city => city.Id == id);
                        SelectedCity = newCity;
                        SelectedCarType = newCity.CarTypes.FirstOrDefault();
                    }

                    tcs.SetResult(true);
                }
                catch (Exception e)
                {
                    tcs.SetException(e);
                }
            });

            return tcs.Task;
        }
        #endregion

        #region private setters/getters

        /// <summary>
        /// The Cities.
        /// </summary>

        public List<City> Cities
        {
            // Each read fetches and deserializes the stored JSON again. A read or parse failure
            // returns an empty list, so lookups such as GetCityById get no match instead of an
            // exception.
            get
            {
                try
                {
                    return JsonConvert.DeserializeObject<List<City>>(_dataStorage.GetItem(Keys.Cities));
                }
                catch (Exception)
                {
                    return new List<City>();
                }
            }
            set
            {
                _dataStorage.SaveItem(JsonConvert.SerializeObject(value), Keys.Cities);
            }
        }

        /// <summary>
        /// Gets or sets the SelectedCity.
        /// </summary>
        public City SelectedCity
        {
            // Matches against the stored id; if no city in the current list has it, for example
            // after the list was replaced, the result is null.
            get => Cities.FirstOrDefault(city => city.Id == SelectedCityId);
            // Only the Id is persisted, so the getter reflects later edits to that City only after
            // Cities is saved again.
            set => _dataStorage.SaveItem(value.Id, Keys.SelectedCityId);
        }

        public string Cookie
        {
            get => _dataStorage.GetItem(Keys.AppCookie);
            set => _dataStorage.SaveItem(value, Keys.AppCookie);
        }

        public string DeviceToken
        {
            get => _dataStorage.GetItem(Keys.DeviceToken);
            set => _dataStorage.SaveItem(value, Keys.DeviceToken);
        }

        public bool IsNotificationsEnabled
        {
            get => _dataStorage.GetBoolItem("isNotificationsEnabled");
            set => _dataStorage.SaveItem(value, "isNotificationsEnabled");
        }

        public string CurrentOrderDomain
        {
            get => _dataStorage.GetItem("currentOrderDomain");
            set => _dataStorage.SaveItem(value, "currentOrderDomain");
        }

        public string CurrentOrderStartAddress
        {
            get => _dataStorage.GetItem("currentOrderStartAddress");
            set => _dataStorage.SaveItem(value, "currentOrderStartAddress");
        }

        public long LastKnownLocationTimestampInSeconds
        {
            get
            {
                var value = _dataStorage.GetItem("lastKnownLocationTimestamp");

                var convertedValue = 0L;
                try
                {
                    // Parsing with the invariant culture matches the setter's ToString format; any
                    // failure, including a null stored value, leaves 0.
                    convertedValue = long.Parse(value, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    // ignored
                }

                return convertedValue;
            }
            set => _dataStorage.SaveItem(value.ToString(CultureInfo.InvariantCulture), "lastKnownLocationTimestamp");
        }

        public string CarClass
        {
            get
            {
                var carClass = _dataStorage.GetItem("carClass");
                // Null or empty storage falls back to "3", so assigning an empty string reads back
                // as "3".
                return string.IsNullOrEmpty(carClass) ? "3" : carClass;
            }

            set => _dataStorage.SaveItem(value, "carClass");
        }

        /// <summary>
        /// Private integer id behind SelectedCity, saved under the same key as the SelectedCity
        /// setter.
        /// </summary>
        private int SelectedCityId
        {
            get => _dataStorage.GetIntItem(Keys.SelectedCityId);
            set => _dataStorage.SaveItem(value, Keys.SelectedCityId);
        }

        /// <summary>
        /// Private integer id behind SelectedCarType, saved under the same key as its setter.
        /// </summary>
        private int SelectedCarTypeId
        {
            get => _dataStorage.GetIntItem(Keys.SelectedCarTypeId);
            set => _dataStorage.SaveItem(value, Keys.SelectedCarTypeId);
        }

        /// <summary>
        /// Gets or sets the SelectedCarType.
        /// </summary>
        public CarType SelectedCarType
        {
            // Searches only the selected city's car types, so an id stored while another city was
            // selected reads back as null. Each read deserializes the city list through
            // SelectedCity.
            get => SelectedCity?.CarTypes.FirstOrDefault(carType => carType.Id == SelectedCarTypeId);
            // Persists only the Id, like SelectedCity; null (a city without car types) stores 0.
            set => _dataStorage.SaveItem(value?.Id ?? 0, Keys.SelectedCarTypeId);
        }

        /// <summary>
        /// Gets or sets the SelectedRadioId.
        /// </summary>
        public string SelectedRadioId
        {
            get => _dataStorage.GetItem("selectedRadioId");
            set => _dataStorage.SaveItem(value, "selectedRadioId");
        }

        /// <summary>
        /// Gets or sets the SelectedRadioName.
        /// </summary>
        public string SelectedRadioName
        {
            get => _dataStorage.GetItem("selectedRadioName");
            set => _dataStorage.SaveItem(value, "selectedRadioName");
        }

        /// <summary>
        /// Gets or sets the SelectedCityCode.
        /// </summary>
        public string SelectedCityCode
        {
            get => _dataStorage.GetItem("cityCode");
            set => _dataStorage.SaveItem(value, "cityCode");
        }        

        /// <summary>
        /// Gets or sets the SelectedLanguage.
        /// </summary>
        public string SelectedLanguage
        {
            get => _dataStorage.GetItem("selectedLanguage");
            set => _dataStorage.SaveItem(value, "selectedLanguage");
        }     

        /// <summary>
        /// Registration is judged only by a non-empty stored cookie; IsCookieExists performs the
        /// same test.
        /// </summary>
        public bool IsRegistered => !string.IsNullOrEmpty(Cookie);

        public bool IsDeaf
        {
            get => _dataStorage.GetBoolItem("deaf");
            set => _dataStorage.SaveItem(value, "deaf");
        }

        public bool DontSpeak
        {
            get => _dataStorage.GetBoolItem("dontspeak");
            set => _dataStorage.SaveItem(value, "dontspeak");
        }

        public bool DontCall
        {
            get => _dataStorage.GetBoolItem("dontcall");
            set => _dataStorage.SaveItem(value, "dontcall");
        }

        public bool EnglishDriver
        {
            get => _dataStorage.GetBoolItem("englishDriver");
            set => _dataStorage.SaveItem(value, "englishDriver");
        }

        public bool RussianDriver
        {
            get => _dataStorage.GetBoolItem("russianDriver");
            set => _dataStorage.SaveItem(value, "russianDriver");
        }

        public bool NoSms
        {
            get => _dataStorage.GetBoolItem("nosms");
            set => _dataStorage.SaveItem(value, "nosms");
        }

        public int NotificationType
        {
            get => _dataStorage.GetIntItem("notificationType");
            set => _dataStorage.SaveItem(value, "notificationType");
        }

        public bool Belt
        {
            get => _dataStorage.GetBoolItem("belt");
            set => _dataStorage.SaveItem(value, "belt");
        }

        public bool WhatsNewWasShown
        {
            get => _dataStorage.GetBoolItem("needShowWhatsNew");
            set => _dataStorage.SaveItem(value, "needShowWhatsNew");
        }

        public bool IsCookieExists()
        {
            return !string.IsNullOrEmpty(Cookie);
        }

        public int TopRatedRidesAmount 
        { 
            get => _dataStorage.GetIntItem("topRatedRidesAmount");
            set => _dataStorage.SaveItem(value, "topRatedRidesAmount"); 
        }

        public bool AppWasAlreadyRated 
        { 
            get => _dataStorage.GetBoolItem("appWasAlreadyRated");
            set => _dataStorage.SaveItem(value, "appWasAlreadyRated");
        }

        public string CurrentDomain
        {
            get => _dataStorage.GetItem("defaultDomain");
            set => _dataStorage.SaveItem(value, "defaultDomain");
        }

        public bool CorporateTrip
        {
            get => _dataStorage.GetBoolItem("corporateTrip");
            set => _dataStorage.SaveItem(value, "corporateTrip");
        }

        public bool IsCorporateTripAwailable
        {
            get => _dataStorage.GetBoolItem("isCorporateTripAwailable");
            set => _dataStorage.SaveItem(value, "isCorporateTripAwailable");
        }

        public bool IsCorporateTripAlreadyInitialized
        {
            get => _dataStorage.GetBoolItem("isCorporateTripAlreadyInitialized");
            set => _dataStorage.SaveItem(value, "isCorporateTripAlreadyInitialized");
        }

        public bool HasPendingTelegramConfirmation
        {
            get => _dataStorage.GetBoolItem("HasPendingTelegramConfirmation");
            set => _dataStorage.SaveItem(value, "HasPendingTelegramConfirmation");
        }

#pragma warning disable RECS0092
        public int AppLaunchesCount
#pragma warning restore RECS0092
        {
            get => _dataStorage.GetIntItem("AppLaunchesCount");
            set => _dataStorage.SaveItem(value, "AppLaunchesCount");
        }
        
        // V12 is because onboarding has updated and require to run second time
        public int AppLaunchesCountV12
        {
            get => _dataStorage.GetIntItem("AppLaunchesCountV12");
            set => _dataStorage.SaveItem(value, "AppLaunchesCountV12");
        }
        
        public bool IsSendFeedbackEnabled
        {
            get => _dataStorage.GetBoolItem("IsSendFeedbackEnabled");
            set => _dataStorage.SaveItem(value, "IsSendFeedbackEnabled");
        }
        
        /// <summary>
        /// Reads the count without changing it; for example, a count of 5 still enables onboarding
        /// and 6 disables it.
        /// </summary>
        public bool IsOnboardingEnabled => AppLaunchesCount <= RequiredOnboardingLaunchesCount;
        /// <summary>
        /// Same test on a separate counter and key, independent of AppLaunchesCount.
        /// </summary>
        public bool IsOnboardingV12Enabled => AppLaunchesCountV12 <= RequiredOnboardingLaunchesCount;
        #endregion
    }
}
