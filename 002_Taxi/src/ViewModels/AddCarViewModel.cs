/*
 * Drives a taxi-ordering screen built around a map in a web view. It tracks the pickup point from
 * three sources: GPS, map drags and a favorites popup. It mirrors the chosen address and
 * coordinates into TaxiSession and SettingsManager, and places the order. OnAppearing starts a
 * refresh loop that polls car arrival time and the city every three seconds. While
 * UserEditedAddress is false, the loop also runs a GPS lookup. One CancellationTokenSource, _cts,
 * stops the loop and the lookups: app sleep, leaving the page and placing an order cancel it, and
 * appearing, resume and a failed order replace it. Map changes go out as JavaScript through
 * MessagingCenter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Navigation;
using Taxi.Networking;
using Taxi.Presentation.Registration;
using Taxi.Resx;
using Taxi.Utilities;
using Taxi.Views;
using Xamarin.Forms;
using Command = Xamarin.Forms.Command;

namespace Taxi.ViewModels
{
    public class AddCarViewModel : INotifyPropertyChanged
    {
        private IGeolocator _locator;
        /// <summary>
        /// Blocks a second favorites popup or account page from opening. OnAppearing clears it, and
        /// so does a selection from the popup.
        /// </summary>
        private bool _navigationReaquested;
        private readonly TaxiSession _session;
        private readonly SettingsManager _settings;
        private readonly UserDataManager _dataManager;
        private readonly TaxiNavigationStack _navigator;
        /// <summary>
        /// Consecutive location exceptions are counted up to this limit before GPS is declared
        /// failed. The count is reset only when a fix arrives while IsGpsFailed is set.
        /// </summary>
        private static readonly int GpsFailuresTreshold = 3;
        private int _gpsFailuresCount;
        /// <summary>
        /// One source is shared by the refresh loop, GPS lookups and reverse geocoding. Cancelling
        /// it stops all of them; a new source is needed to start them again.
        /// </summary>
        private CancellationTokenSource _cts;
        /// <summary>
        /// This is the favorite most recently picked. OnMapMoved keeps its name as the address
        /// while the map centre stays within 100 of it.
        /// </summary>
        private IPointOfInterest _lastSelectedUserPoint;
        /// <summary>
        /// The popup is kept here so the ItemSelected handler can be detached later, either on
        /// selection or on the next OnAppearing.
        /// </summary>
        private FavoritesAddressPopup _favoritesAddressPage;

        public AddCarViewModel()
        {
            _session = TaxiSession.Instance;
            _settings = SettingsManager.Instance;
            _dataManager = UserDataManager.Instance;
            _navigator = TaxiNavigationStack.Instance;
            // The locator is set up before the commands exist, so FindMyLocationCommand always has
            // a geolocator to use.
            InitializeGeolocator();

            CallTaxiCommand = new Command(OnCallTaxiClicked);
            FavoritePageCommand = new Command(OnFavoritesCommand);
            // Passing true marks the lookup as user-requested. That clears the edited flag, so the
            // GPS result may replace the current address.
            FindMyLocationCommand = new Command(() => FindMyLocation(true));
            WebViewPressedGestureCommand = new Command(OnWebViewPressed);
            ClosePopupCommand = new Command(OnClosePopupClicked);
        }

        #region Commands

        public Command FavoritePageCommand { get; }
        public Command ServicePhoneClickedCommand { get; }
        public Command CallTaxiCommand { get; }
        public Command FindMyLocationCommand { get; }
        public ICommand WebViewPressedGestureCommand { get; }
        public ICommand ClosePopupCommand { get; }

        #endregion

        #region Properties

        public string CarTime { get; set; }
        public bool IsGpsFailed { get; set; }
        public bool CanMakeOrder { get; set; }
        public AddressWithPositionModel GpsAddressWithPosition { get; set; }
        public AddressWithPositionModel ManualAddressWithPosition { get; set; }
        /// <summary>
        /// The colour starts near-black. It turns Gray whenever UserEditedAddress is assigned and
        /// Black when UserLocationName changes.
        /// </summary>
        public Color AddressColor { get; set; } = Color.FromRgb(1, 1, 1);
        public bool ShowFindLocationButton { get; set; }

        public bool ShowAddressProgressIndicator { get; set; }

        /// <summary>
        /// Any assignment is copied to the session and to ClientMovedMap, and toggles the
        /// find-location button. It also sets the colour to Gray, even when the value is false.
        /// </summary>
        public bool UserEditedAddress
        {
            get => _userEditedAddress;
            set
            {
                _userEditedAddress = value;
                _session.UserEditedAddress = value;
                _settings.ClientMovedMap = value;
                ShowFindLocationButton = value;
                AddressColor = Color.Gray;
            }
        }

        public City CurrentCity
        {
            get => _session.CurrentCity;
            set
            {
                // Assigning the same city again does not write to the session.
                if (Equals(CurrentCity, value)) return;
                _session.CurrentCity = value;
            }
        }

        public string UserLocationName
        {
            get => _userLocationName;
            set
            {
                // Identical names, compared ordinally, are ignored. Otherwise the name goes to the
                // session first, because NoAddressCriteria is checked against session state to
                // enable ordering.
                if (string.Equals(_userLocationName, value, StringComparison.Ordinal)) return;
                _userLocationName = value;
                _session.UserLocationName = value;
                CanMakeOrder = !_session.NoAddressCriteria();
                AddressColor = Color.Black;
            }
        }

        /// <summary>
        /// Copies the local GPS failure flag into the session so other screens see it.
        /// </summary>
        public void OnIsGpsFailedChanged()
        {
            _session.IsGpsFailed = IsGpsFailed;
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Subscribes to sleep and resume, resets the navigation guard and creates a fresh token.
        /// The returned task awaits the refresh loop, so it completes only after that token is
        /// cancelled.
        /// </summary>
        public async Task OnAppearing()
        {
            MessagingCenter.Subscribe<App>(this, MessageKeys.AppOnSleep, AppOnSleep);
            MessagingCenter.Subscribe<App>(this, MessageKeys.AppOnResume, AppOnResume);
            _navigationReaquested = false;
            _cts = new CancellationTokenSource();
            IsGpsFailed = _session.IsGpsFailed;

            CanMakeOrder = !_session.NoAddressCriteria();
            if (_session.FavoriteAddress != null)
            {
                ShowFindLocationButton = true;
                // The saved place chosen on the map page is the pickup, so the polling's automatic
                // location lookup leaves it in place.
                UserEditedAddress = true;
                OnSelectedUserPointChanged(_session.FavoriteAddress);
                MoveMapToPosition(_session.FavoriteAddress.PointPosition());
            }

            // A popup reference is still set here only if no selection event came back. The stale
            // handler is detached so a later event cannot reach this view model.
            if (_favoritesAddressPage != null)
            {
                _favoritesAddressPage.ItemSelected -= SearchPointPositionReceived;
                _favoritesAddressPage = null;
            }

            await OnTimerActionAsync();
        }

        /// <summary>
        /// A coordinate of zero means no stored position. In that case the map shows the whole city
        /// and the address prompts for input. Marking the address as edited keeps the loop's GPS
        /// lookup from replacing it.
        /// </summary>
        public void OnWebViewLoadingFinished()
        {
            if (!_settings.Coox.Equals(0) &&
                !_settings.Cooy.Equals(0))
            {
                var position = new Position
                {
                    Latitude = _settings.Coox,
                    Longitude = _settings.Cooy
                };
                MoveMapToPosition(position);
            }
            else
            {
                ShowCityBounds();
                UserLocationName = AppResources.WebStartPageFindAddressLabel;
                UserEditedAddress = true;
            }
        }

        public void OnDisappearing()
        {
            Dispose();
        }

        private void AppOnSleep(App arg1)
        {
            // Stops the refresh loop and any GPS or geocoding call using the current token while
            // the app is in the background.
            _cts?.Cancel(false);
        }

        private async void AppOnResume(App arg1)
        {
            // The old source stays cancelled. A new one lets the restarted loop run.
            _cts = new CancellationTokenSource();
            await OnTimerActionAsync();
        }

        /// <summary>
        /// Cancels the refresh loop and drops the sleep and resume subscriptions. Without this, the
        /// loop and the handlers would keep running after the page is gone.
        /// </summary>
        public void Dispose()
        {
            _cts?.Cancel(false);
            MessagingCenter.Unsubscribe<App>(this, MessageKeys.AppOnSleep);
            MessagingCenter.Unsubscribe<App>(this, MessageKeys.AppOnResume);
        }

        private async void OnCallTaxiClicked()
        {
            // The order button is disabled first so repeated taps cannot send two orders. It is
            // re-enabled only on the early error paths.
            CanMakeOrder = false;
            if (_session.NoAddressCriteria())
            {
                _navigator.DisplayAlert("", AppResources.cant_determine_addr, AppResources.DialogOk);
                CanMakeOrder = true;
                return;
            }

            // Polling stops before the order is sent. On the registration path it stays stopped,
            // and CanMakeOrder stays false, until OnAppearing or a resume restarts it.
            _cts?.Cancel(false);
            if (!_dataManager.IsCookieExists())
            {
                _navigator.PushPageAsync(new RegisterUserPage(false, _session.LocationName));
                return;
            }

            try
            {
                var isEnabled = await DependencyService.Get<INotificationSettingsProvider>().IsNotificationsEnabled();
                if (isEnabled)
                {
                    var _ = UserDataManager.Instance.DeviceToken;
                }

                // Sends pickup and destination names from the session, plus the favorite's id,
                // which is null when no favorite is set.
                var result = await TaxiClient.Instance.MakeOrderAsync(
                    _session.LocationName,
                    _session.FinishLocationName,
                    _session.FavoriteAddress?.Id);

                ProceedAfterMakeOrder(result);
            }
            catch (Exception ex)
            {
                _navigator.DisplayAlert("", AppResources.cant_connect_to_server, AppResources.DialogOk);
                CanMakeOrder = true;
                // The refresh loop was stopped for the order; it resumes as after a sleep.
                _cts = new CancellationTokenSource();
                await OnTimerActionAsync();
            }
        }

        /// <summary>
        /// The result string is not inspected; any reply closes the popup.
        /// </summary>
        private void ProceedAfterMakeOrder(string result)
        {
            OnClosePopupClicked();
        }

        private async void OnFavoritesCommand(object obj)
        {
            if (_navigationReaquested) return;

            _navigationReaquested = true;

            // The address is marked as edited before the popup opens, so the GPS lookup in the
            // loop cannot overwrite it meanwhile.
            UserEditedAddress = true;

            _favoritesAddressPage = new FavoritesAddressPopup();
            _favoritesAddressPage.ItemSelected += SearchPointPositionReceived;
            await PopupNavigation.Instance.PushAsync(_favoritesAddressPage);
        }

        /// <summary>
        /// Shares the navigation guard with the favorites popup and opens the balance top-up page
        /// for the stored cookie.
        /// </summary>
        private void OnAccountClicked(object obj)
        {
            if (_navigationReaquested) return;

            _navigationReaquested = true;

            var topupUri = TaxiClient.Instance.GetTopupUri(UserDataManager.Instance.Cookie);
            _navigator.PushPageAsync(new HybridWebPage(topupUri.AbsoluteUri, AppResources.BalanceTitle));
        }

        private async Task OnCityUpdated(City city)
        {
            _session.CurrentCity = city;
            // Zero coordinates act as the no-position marker that OnWebViewLoadingFinished, MapUri
            // and AutoUpdateCity check for. The map therefore falls back to the new city's bounds.
            _settings.UpdateCoordinates(new Position
            {
                Latitude = 0,
                Longitude = 0,
                Accuracy = 1
            });

            UserLocationName = AppResources.WebStartPageFindAddressLabel;
            ShowCityBounds();
            await _dataManager.SelectCity(city.Id);
        }

        /// <summary>
        /// The URI is built from the session domain and the device language. The cookie is appended
        /// only for registered users. Both coordinates are appended only when Coox is nonzero; Cooy
        /// alone is not checked.
        /// </summary>
        public string MapUri
        {
            get
            {
                var uri = "https://" + _session.Domain + "/root//mainmap/?lang=" + UiUtilities.GetDeviceLanguageCode();


                if (UserDataManager.Instance.IsRegistered)
                {
                    uri += "&cookie=" + UserDataManager.Instance.Cookie;
                }

                if (_settings.Coox != 0)
                {
                    uri += "&coox=" + CultureHelper.DoubleToString(_settings.Coox)
                           + "&cooy=" + CultureHelper.DoubleToString(_settings.Cooy);
                }

                return uri;
            }
        }

        private void InitializeGeolocator()
        {
            _locator = CrossGeolocator.Current;
            _locator.DesiredAccuracy = 5;
        }

        private async void FindMyLocation(bool byUser)
        {
            // Any manual or favorite pickup is dropped before the lookup. Once resolved, the GPS
            // result is the only address source.
            ShowFindLocationButton = false;
            ManualAddressWithPosition = null;
            _session.FavoriteAddress = null;
            if (byUser)
            {
                UserEditedAddress = false;
                UserLocationName = AppResources.WebStartPageSearchLabel;
            }

            // The token is read when the background work runs. A cancelled token makes the lookup
            // return null, and the alert is then skipped.
            var position = await BackgroundInvoker(async () => await GetLocationTaskAsync(_cts.Token));
            if (position is null)
            {
                if (!_cts.IsCancellationRequested)
                {
                    _navigator.DisplayAlert("", AppResources.cant_determine_addr, AppResources.DialogOk);
                    UserLocationName = AppResources.WebStartPageFindAddressLabel;
                    UserEditedAddress = true;
                }

                return;
            }

            GpsAddressWithPosition = await BackgroundInvoker(async () =>
                await GetAddressWithPositionByPositionAsync(position, _cts.Token));

            // If reverse geocoding fails, the raw GPS position is still stored below.
            if (GpsAddressWithPosition != null)
            {
                position = GpsAddressWithPosition.Position;
                // This is checked after both awaits. If the user drags the map during the lookup,
                // the drag wins and the GPS result neither moves the map nor renames the address.
                if (!UserEditedAddress)
                {
                    MoveMapToPosition(position);
                    if (GpsAddressWithPosition.ContainsAddress)
                    {
                        UserLocationName = GpsAddressWithPosition.Address;
                    }
                }
            }

            _settings.UpdateCoordinates(position);
        }

        /// <summary>
        /// Each attempt waits at most two seconds. A null fix retries, and disabled location
        /// services fail at once. Null is returned on cancellation or once IsGpsFailed is set.
        /// </summary>
        private async Task<Position> GetLocationTaskAsync(CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                if (!_locator.IsGeolocationEnabled)
                {
                    IsGpsFailed = true;
                    return null;
                }

                try
                {
                    var position = await _locator.GetPositionAsync(TimeSpan.FromSeconds(2), token, false);

                    if (position is null)
                    {
                        continue;
                    }

                    if (IsGpsFailed)
                    {
                        Interlocked.Exchange(ref _gpsFailuresCount, 0);
                        IsGpsFailed = false;
                    }
                    return position;
                }
                catch (Exception ex)
                {
                    // Failures 1 to 4 raise the count from 0 to 4. On failure 5 the count, 4,
                    // exceeds 3, so IsGpsFailed is set and the loop breaks.
                    if (!IsGpsFailed && _gpsFailuresCount > GpsFailuresTreshold)
                    {
                        IsGpsFailed = true;
                    }
                    else if (!IsGpsFailed)
                    {
                        Interlocked.Increment(ref _gpsFailuresCount);
                    }

                    if (IsGpsFailed)
                    {
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// The lookup is tried up to three times; any exception counts as one try. After three
        /// failures it returns null, which callers treat as no address.
        /// </summary>
        private async Task<AddressWithPositionModel> GetAddressWithPositionByPositionAsync(
            Position position,
            CancellationToken? token = default)
        {
            var counter = 0;
            while (counter < 3)
            {
                try
                {
                    return await _session.GetAddressFromCoordinatesAsync(position, token);
                }
                catch (Exception ex)
                {
                    counter++;
                    continue;
                }
            }

            return null;
        }

        public void OnWebViewPressed()
        {
            UserEditedAddress = true;
        }

        public async Task OnMapMoved(Position position)
        {
            // With no recent favorite, or after moving more than 100 away from it, the new centre
            // becomes a manual pickup. A position-only model is stored first, then replaced by the
            // geocoding result, which may be null.
            if (NeedUpdateAddress(_lastSelectedUserPoint, position))
            {
                UserEditedAddress = true;
                _lastSelectedUserPoint = null;
                _session.FavoriteAddress = null;
                ManualAddressWithPosition = new AddressWithPositionModel
                {
                    Position = position
                };
                ManualAddressWithPosition = await BackgroundInvoker(async () =>
                    await GetAddressWithPositionByPositionAsync(position, _cts?.Token));
                if (ManualAddressWithPosition != null && ManualAddressWithPosition.ContainsAddress)
                {
                    UserLocationName = ManualAddressWithPosition.Address;
                }
            }
            else
            {
                // Small moves near a chosen favorite keep its name instead of geocoding again.
                UserLocationName = _lastSelectedUserPoint.Name;
            }

            // The new centre is stored in both branches, so car-time polling and city detection
            // follow the map.
            _settings.UpdateCoordinates(position);
        }

        private bool NeedUpdateAddress(IPointOfInterest userPoint, Position position)
        {
            // Having no favorite, or a null position, always counts as needing a new address. So
            // does a point whose position throws.
            if (userPoint == null || position == null) return true;

            try
            {
                var userLat = userPoint.PointPosition().Latitude;
                var userLon = userPoint.PointPosition().Longitude;
                return CooUtils.HaversineInM(position.Latitude, position.Longitude, userLat, userLon) > 100;
            }
            catch
            {
                return true;
            }
        }

        #region Reactive behaviour

        /// <summary>
        /// The field is volatile because it is written on the UI side and read by the refresh loop
        /// on a pool thread.
        /// </summary>
        private volatile bool _userEditedAddress;
        private string _userLocationName;

        /// <summary>
        /// Runs the asynchronous operation on the thread pool. In the overload below, the token
        /// only stops the work from starting.
        /// </summary>
        private async Task<TResult> BackgroundInvoker<TResult>(Func<Task<TResult>> operation)
        {
            return await Task.Run(() => operation());
        }

        private async Task<TResult> BackgroundInvoker<TResult>(Func<Task<TResult>> operation, CancellationToken token)
        {
            return await Task.Run(() => operation(), token);
        }

        private async Task OnTimerActionAsync()
        {
            // The whole loop runs on the thread pool, so awaiting this lasts until the loop's
            // token is cancelled.
            await Task.Run(async () => { await GetAllInformationAndUpdateUi(); });
        }

        /// <summary>
        /// Each cycle starts the car-time request and, if the address was not edited, a GPS lookup.
        /// It then waits for the car time, detects the city and sleeps three seconds. Cancellation
        /// exceptions are swallowed so the loop ends by rechecking the token.
        /// </summary>
        private async Task GetAllInformationAndUpdateUi()
        {
            // The loop keeps the token it started with, so a resume's new source starts its own.
            var token = _cts.Token;
            while (!token.IsCancellationRequested)
            {
                var getCarTimeTask = GetCarTimeAndUpdateUiAsync(token);

                if (!UserEditedAddress)
                {
                    // FindMyLocation is async void and is not awaited, so a slow lookup can
                    // overlap the next cycle.
                    FindMyLocation(false);
                }

                try
                {
                    await Task.Run(async () =>
                    {
                        await getCarTimeTask;
                        AutoUpdateCity();
                    }, token);
                }
                catch (TaskCanceledException ex)
                {
                }

                try
                {
                    await Task.Delay(TimeSpan.FromSeconds(3), token);
                }
                catch (TaskCanceledException ex)
                {
                }
            }
        }

        private void AutoUpdateCity()
        {
            // The city is detected from stored coordinates and skipped while either coordinate is
            // zero, the no-position marker.
            var x = SettingsManager.Instance.Coox;
            var y = SettingsManager.Instance.Cooy;
            if (!x.Equals(0) && !y.Equals(0))
            {
                CurrentCity = LocationHelper.AutoDetectCity(_session.Cities, x, y);
            }
        }

        private async Task GetCarTimeAndUpdateUiAsync(CancellationToken? token = default)
        {
            var coox = _settings.Coox;
            var cooy = _settings.Cooy;

            try
            {
                // Uses the coordinates read at the start of the call. Any failure shows an empty
                // time instead of a stale one.
                CarTime = await TaxiClient.Instance.GetCarTime(coox, cooy, token);
            }
            catch (Exception ex)
            {
                CarTime = "";
            }
        }

        private void MoveMapToPosition(Position position)
        {
            ExecuteJavaScriptOnView(Scripts.MoveMapJavaScript(position));
        }

        private void ShowCityBounds()
        {
            var script = Scripts.ShowAllCityJavaScript(
                CultureHelper.DoubleToString(CurrentCity.CenterLatitude),
                CultureHelper.DoubleToString(CurrentCity.CenterLongitude));

            ExecuteJavaScriptOnView(script);
        }

        private void ExecuteJavaScriptOnView(string script)
        {
            // Scripts are sent as messages, so this view model holds no reference to the web view.
            MessagingCenter.Send(this, MessageKeys.EvaluateJavaScript, script);
        }

        private async void SearchPointPositionReceived(object sender, FavoritesAddressPopup.ItemSelectedEventArgs args)
        {
            // The handler is detached before anything else so one popup cannot deliver a second
            // selection.
            _favoritesAddressPage.ItemSelected -= SearchPointPositionReceived;
            _favoritesAddressPage = null;
            _navigationReaquested = false;

            IPointOfInterest selectedPoint = args.SelectedItem;

            if (selectedPoint == null)
            {
                await PopupNavigation.Instance.PopAsync();
                return;
            }

            OnSelectedUserPointChanged(selectedPoint);

            // Favorites whose latitude truncates to 0, meaning between -1 and 1, are treated as
            // having no coordinates. Those are geocoded by name after the popup closes.
            if ((int)selectedPoint.PointPosition().Latitude != 0)
            {
                MoveMapToPosition(selectedPoint.PointPosition());
            }

            await PopupNavigation.Instance.PopAsync();

            if ((int)selectedPoint.PointPosition().Latitude == 0)
            {
                ShowAddressProgressIndicator = true;
                var position = await FindPositionByAddress(selectedPoint.Name);
                ShowAddressProgressIndicator = false;

                // The coordinates are written back as invariant-culture strings, so PointPosition
                // reads the geocoded values on the next call.
                selectedPoint.Latitude = position.Latitude.ToString(CultureInfo.InvariantCulture);
                selectedPoint.Longitude = position.Longitude.ToString(CultureInfo.InvariantCulture);

                OnSelectedUserPointChanged(selectedPoint);

                if ((int)selectedPoint.PointPosition().Latitude != 0)
                {
                    MoveMapToPosition(selectedPoint.PointPosition());
                }
                else
                {
                    // If geocoding gave no usable latitude, the map shows the city bounds instead.
                    ShowCityBounds();
                }
            }
        }

        /// <summary>
        /// Sets the name, the manual pickup model and the stored coordinates from the point. It
        /// remembers the point so OnMapMoved can keep its name for small moves.
        /// </summary>
        private void OnSelectedUserPointChanged(IPointOfInterest point)
        {
            UserLocationName = point.Name;
            ManualAddressWithPosition = new AddressWithPositionModel(point.PointPosition(), point.Name);
            _settings.UpdateCoordinates(point.PointPosition());
            _lastSelectedUserPoint = point;
        }

        private async Task<Position> FindPositionByAddress(string address)
        {
            return await TaxiClient.Instance.GetPositionFromLocationName(address);
        }

        private void OnClosePopupClicked()
        {
            MessagingCenter.Send(this, MessageKeys.ClosePopup);
        }

        #endregion
    }
}
