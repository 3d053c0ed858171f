/*
 * Keeps the app-wide session state in one shared instance: the city list and current city, the
 * user, the start and finish address names, and a pending deep link. Domain and the geocoding
 * calls both read CurrentCity, so a city must be selected before any address is looked up. Reverse
 * geocoding stores its result as a private GPS address name. LocationName returns that name until
 * the user edits the address, and CleanOrderSessionData resets that override. Deep links and
 * universal links are parsed into typed objects, which stay in DeepLink until InvalidateDeepLink
 * clears it.
 */
using Xamarin.Forms;
using Taxi.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using Plugin.Geolocator.Abstractions;
using System.Threading.Tasks;
using Taxi.DataAccess;
using Taxi.Deeplink;
using Taxi.Diagnostics;
using Taxi.Exceptions;
using Taxi.Model;
using Taxi.Model.ServerModel;
using CarType = Taxi.Model.ServerModel.CarType;
using Taxi.Navigation;
using System.Threading;

namespace Taxi.Networking
{
    public sealed class TaxiSession : Core.Singletone<TaxiSession>
    {
        List<City> _cities;

        #region Properties

        public string UserLocationName { get; set; } = string.Empty;
        public string FinishLocationName { get; set; } = string.Empty;
        public City CurrentCity { get; set; }
        /// <summary>
        /// Falls back from the current city's domain to the domain stored in UserDataManager. If
        /// that one is blank or whitespace, Constants.DefaultDomain is used.
        /// </summary>
        public string Domain => CurrentCity?.Domain ??
                                (string.IsNullOrWhiteSpace(Core.Singletone<UserDataManager>.Instance.CurrentDomain)
                                    ? Constants.DefaultDomain
                                    : Core.Singletone<UserDataManager>.Instance.CurrentDomain);
        public List<City> Cities
        {
            get => _cities;
            set
            {
                // Sorting by Id on assignment keeps SelectNextCity cycling in Id order. Assigning
                // null throws from OrderBy.
                _cities = value.OrderBy(o => o.Id).ToList();
            }
        }
        public bool UserEditedAddress { get; set; }
        public UserPoint FavoriteAddress { get; set; }
        public bool IsGpsFailed { get; set; }

        private string _gpsLocationName = string.Empty;

        /// <summary>
        /// Until the user edits the address, this returns the name from the last reverse geocoding.
        /// After an edit it prefers the chosen favorite address's name and then the typed
        /// UserLocationName.
        /// </summary>
        public string LocationName
        {
            get
            {
                if (!UserEditedAddress)
                {
                    return _gpsLocationName;
                }

                return FavoriteAddress?.Name ?? UserLocationName;
            }
        }

        public UserModel UserModel { get; set; }

        public bool NeedReloadStartupData { get; set; } = false;

        public bool IsPermissionRequested { get; set; }

        [Obsolete]
        public bool CanMakeOrder => UserModel == null || UserModel.CurrentStatus == UserStatus.NoOrder;

        public bool IsOnboardingV12Complete { get; set; }

        public string CarArrivalTime { get; internal set; }

        public bool IsColdStart { get; set; } = true;

        #endregion

        public bool ShouldShowBalance()
        {
            // Hidden when the balance is null, empty or exactly "0". A value such as "0.00" still
            // counts as showable.
            return !string.IsNullOrEmpty(UserModel?.UserBalance) && !UserModel.UserBalance.Equals("0");
        }

        public bool NoAddressCriteria()
        {
            // True when no real start address is set, meaning the name is empty or still equals
            // one of the placeholder texts shown in place of an address.
            return string.IsNullOrEmpty(UserLocationName)
                || UserLocationName == "Смените город в настройках"
                || UserLocationName == Resx.AppResources.WebStartPageSearchLabel
                || UserLocationName == Resx.AppResources.WebStartPageFindAddressLabel;
        }

        /// <summary>
        /// Asks the API for the address at the given coordinates, using the current city's domain
        /// and geocoder, and stores the result as the GPS location name. An
        /// AddressNotFoundException produces, and stores, an empty string. Other exceptions reach
        /// the caller. CurrentCity must be set.
        /// </summary>
        public async Task<string> GetAddressFromCoordinatesAsync(
            string lat,
            string lng,
            string coor,
            CancellationToken? token = null)
        {
            try
            {
                var resultAddress = await Core.Singletone<ApiClient>.Instance
                 .GetAddressFromCoordinates(
                     Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain,
                     Core.Singletone<TaxiSession>.Instance.CurrentCity.Geocoder,
                     lat,
                     lng, 
                     coor,
                     Core.Singletone<UserDataManager>.Instance.Cookie,
                     token);
                return _gpsLocationName = resultAddress;
            }
            catch (AddressNotFoundException)
            {
                return _gpsLocationName = string.Empty;
            }
            catch (SimilarUriException)
            {
                throw;
            }
        }

        /// <summary>
        /// Without a UserModel, only the plain geocoder is used. With a user, a pinned address for
        /// the point is tried first, and the plain lookup runs only when that result holds no
        /// address. Coordinates are formatted with CultureHelper before they are sent.
        /// </summary>
        public async Task<AddressWithPositionModel> GetAddressFromCoordinatesAsync(Position position, CancellationToken? token = null)
        {
            var latStr = CultureHelper.DoubleToString(position.Latitude);
            var lngStr = CultureHelper.DoubleToString(position.Longitude);
            var accStr = CultureHelper.DoubleToString(position.Accuracy);

            if (Core.Singletone<TaxiSession>.Instance.UserModel == null)
            {
                var address = await GetAddressFromCoordinatesAsync(latStr, lngStr, accStr, token);
                return new AddressWithPositionModel()
                {
                    Address = address,
                    Position = position
                };
            }

            var result = await GetPinnedAddressFromCoordinatesAsync(latStr, lngStr, accStr, Core.Singletone<UserDataManager>.Instance.Cookie, token);

            if (!result.ContainsAddress)
            {
                var address = await GetAddressFromCoordinatesAsync(latStr, lngStr, accStr, token);
                result = new AddressWithPositionModel()
                {
                    Address = address,
                    Position = position
                };
            }

            return result;
        }

        /// <summary>
        /// On AddressNotFoundException this returns a new empty model instead of failing. The
        /// caller then tests that model with ContainsAddress.
        /// </summary>
        async Task<AddressWithPositionModel> GetPinnedAddressFromCoordinatesAsync(
            string latitude,
            string longitude,
            string accuracy,
            string cookie,
            CancellationToken? token = null)
        {
            try
            {
                var resultAddress = await Core.Singletone<ApiClient>.Instance.GetPinnedAddressFromCoordinates(Core.Singletone<TaxiSession>.Instance.CurrentCity.Domain, Core.Singletone<TaxiSession>.Instance.CurrentCity.Geocoder, latitude, longitude, accuracy, cookie, token);
                _gpsLocationName = resultAddress.Address;
                return resultAddress;
            }
            catch (AddressNotFoundException)
            {
                return new AddressWithPositionModel();
            }
            catch (SimilarUriException)
            {
                throw;
            }
        }

        /// <summary>
        /// Clearing UserEditedAddress makes LocationName return the GPS name again.
        /// </summary>
        public void CleanOrderSessionData()
        {
            UserEditedAddress = false;
            FavoriteAddress = null;

            SettingsManager.Instance.CarAmount = 1;
        }


        public void SelectCity(int id=1)
        {
            // Throws InvalidOperationException when no city has the id.
            CurrentCity = Cities.First(city => city.Id == id);
        }

        public void SelectNextCity()
        {
            // Moves to the city after the current one and wraps around to the first. For example,
            // with ids 1, 2, 5 and current 5, it selects 1. If CurrentCity is not in the list,
            // nothing changes.
            for (int i = 0; i < Cities.Count; i++)
            {
                var city = Cities[i];
                if (CurrentCity.Id == city.Id)
                {
                    if (i + 1 >= Cities.Count)
                    {
                        SelectCity(Cities[0].Id);
                        return;
                    }

                    SelectCity(Cities[i + 1].Id);
                    return;
                }
            }
        }

        #region Deeplink 

        public object DeepLink { get; private set; }

        public void ProcessDeepLink(string deepLink)
        {
            // A malformed string makes new Uri throw. That error, and any failure inside the link
            // constructors, is swallowed and DeepLink keeps its previous value.
            try
            {
                var uri = new Uri(deepLink);
                // The URI host is parsed, ignoring case, as the DeepLinkType that picks the link
                // class. For example, a host of "order" builds an OrderDeepLink.
                Enum.TryParse(uri.Host, true, out DeepLinkType deepLinkType);

                switch (deepLinkType)
                {
                    case DeepLinkType.Order:
                        {
                            DeepLink = new OrderDeepLink(uri);
                            break;
                        }
                    case DeepLinkType.Promocode:
                        {
                            DeepLink = new PromocodeDeepLink(uri);
                            break;
                        }
                    case DeepLinkType.Delivery:
                        {
                            DeepLink = new DeliveryDeepLink(uri);
                            break;
                        }
                }
            }
            catch
            {
                // ntr
            }
        }

        public void ProcessUniversalLink(string universalLink)
        {
            try
            {
                var uri = new Uri(universalLink);
                // Accepts only links on host delivery.example whose first path segment is
                // "restaurant/". For example, the path /restaurant/42 yields the segments "/",
                // "restaurant/" and "42", so a length of 3 passes.
                if (uri.Host == "delivery.example" && uri.Segments.Length > 2 && uri.Segments[1] == "restaurant/")
                {
                    DeepLink = new RestaurantUniversalLink(uri);
                }
            }
            catch
            {
                // Any failure, including a string that cannot be parsed, is logged as an invalid
                // link, and DeepLink is left unchanged.
                Logger.TrackError(new ArgumentException($"Universal link is not valid - {universalLink}"), null);
            }
        }

        public void InvalidateDeepLink()
        {
            DeepLink = null;
        }

        #endregion Deeplink
    }
}
