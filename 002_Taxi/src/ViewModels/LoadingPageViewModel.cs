/*
 * Drives the startup screen. It gets the user's position, loads config and cities when needed,
 * settles the current city, then replaces the loading page with the start page. State is shared
 * through the TaxiSession, UserDataManager and SettingsManager singletons. OnAppearing starts the
 * flow when connected and subscribes to connection changes; OnDisappearing must be called to
 * unsubscribe. A reconnection from offline reruns Init, and RetryCommand lets the user rerun it.
 * Navigation can be reached from thread-pool tasks, so the volatile flag prevents overlapping
 * runs, and the page work itself is marshalled to the main thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using FFImageLoading;
using FormsControls.Base;
using Plugin.Connectivity;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using PropertyChanged;
using Taxi.Annotations;
using Taxi.DataAccess;
using Taxi.Diagnostics;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Navigation;
using Taxi.Networking;
using Taxi.Presentation.Main;
using Taxi.Utilities;
using Taxi.Views;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Taxi.ViewModels
{
    public class LoadingPageViewModel : INotifyPropertyChanged
    {
        private readonly IGeolocator _locator;
        private readonly TaxiSession _session;
        private readonly UserDataManager _dataManager;
        private readonly EasyPermissions _easyPermissions;
        private readonly SettingsManager _settings;

        /// <summary>
        /// Volatile because NavigateByStatusAsync can run on thread-pool threads started by
        /// Task.Run as well as on the UI thread.
        /// </summary>
        private volatile bool _navigationIsProgress;
        
        public event PropertyChangedEventHandler PropertyChanged;
        
        public bool IsError
        {
            get;
            set;
        }
        
        public bool IsConnected
        {
            get;
            private set;
        }
        
        /// <summary>
        /// True only while a config load has failed and the device is online.
        /// </summary>
        public bool ShowRetry { get { return IsError && IsConnected; } }
        
        public ICommand RetryCommand { get; }

        public LoadingPageViewModel()
        {
            _session = Core.Singletone<TaxiSession>.Instance;
            _dataManager = Core.Singletone<UserDataManager>.Instance;
            _easyPermissions = EasyPermissions.Instance;
            _settings = SettingsManager.Instance;
            _locator = CrossGeolocator.Current;
            // Desired accuracy for position requests, in meters.
            _locator.DesiredAccuracy = 25;
            RetryCommand = new Command(Init);

            // These counters grow each time this view model is constructed.
            _dataManager.AppLaunchesCount++;
            _dataManager.AppLaunchesCountV12++;

            _dataManager.IsCorporateTripAlreadyInitialized = false;
        }

        public void OnAppearing()
        {
            IsConnected = CrossConnectivity.Current.IsConnected;
            MessagingCenter.Subscribe<App, bool>(this, MessageKeys.ConnectionStatusChanged, OnConnectionChanged);
            // Init runs here only while no permission request is pending. Otherwise it runs on a
            // later reconnection or through RetryCommand.
            if (_session.IsPermissionRequested == false && IsConnected)
            {
                Init();
            }
        }

        public void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<App, bool>(this, MessageKeys.ConnectionStatusChanged);
        }

        private async void Init()
        {
            IsError = false;

            var position = await TryGetPositionAsync();
            if (position != null)
            {
                _settings.UpdateCoordinates(position);
            }

            if (_session.CurrentCity == null || _session.NeedReloadStartupData)
            {
                // Fire-and-forget on the thread pool. Init returns before cities are loaded, and
                // the later navigation comes from a background thread.
                Task.Run(async () => { await TryGetCitiesAsync(position); });
            }
            else
            {
                // A city is already chosen and no reload is flagged, so the config request is
                // skipped.
                NavigateByStatusAsync();
            }
        }

        private void OnConnectionChanged(App sender, bool isConnected)
        {
            // Only an offline-to-online change triggers Init. IsConnected is updated afterwards,
            // so this check compares against the previous state.
            if (isConnected && !IsConnected)
            {
                Init();
            }

            IsConnected = isConnected;
        }

        private async Task TryGetCitiesAsync(Position userPosition)
        {
            // The image library's disk cache is cleared before each config load.
            await ImageService.Instance.InvalidateDiskCacheAsync();

            var client = Core.Singletone<TaxiClient>.Instance;

            var config = await client.GetConfigAsync();
            if (config != null)
            {
                _session.NeedReloadStartupData = false;
                _session.Cities = config.Cities;
                _dataManager.IsSendFeedbackEnabled = config.IsSendFeedbackEnabled;
                _dataManager.WebViewMenuItems = config.MenuItems;
                await _dataManager.SaveCitiesAsync(config.Cities);
                await DetectCurrentCityAsync(config.Cities, userPosition);
            }
            else
            {
                // A null config sets IsError. NavigateByStatusAsync then returns without
                // navigating, and ShowRetry becomes true while online.
                IsError = true;
            }
        }

        private async Task DetectCurrentCityAsync(List<City> cities, Position userPosition)
        {
            if (userPosition != null)
            {
                try
                {
                    // Any exception from detection or from saving the city falls through to the
                    // fallback city.
                    var city = LocationHelper.AutoDetectCity(cities, userPosition.Latitude, userPosition.Longitude);
                    _session.CurrentCity = city;
                    await _dataManager.SelectCity(city.Id);
                    NavigateByStatusAsync();
                }
                catch (Exception e)
                {
                    await HandleAutoDetectFail(e);
                }
            }
            else
            {
                await HandleAutoDetectFail(new Exception("UserPosition is null."));
            }
        }

        private async Task<Position> TryGetPositionAsync()
        {
            Position position = null;
            var hasPermission = false;

            if (Device.RuntimePlatform == Device.iOS && DeviceInfo.Version.Major >= 14)
            {
                hasPermission = await _easyPermissions.CheckAndRequestLocationWhenInUsePermissionOnIOS14();
            }
            else
            {
                hasPermission = await _easyPermissions.CheckAndRequestPermission<LocationWhenInUsePermission>(Permission.LocationWhenInUse, "", null);
            }
            
            if (hasPermission)
            {
                try
                {
                    // The last known fix is tried first. Only if it is null is a fresh fix
                    // requested, with a 5 second timeout.
                    position = await _locator.GetLastKnownLocationAsync();

                    if (position == null)
                    {
                        position = await _locator.GetPositionAsync(TimeSpan.FromSeconds(5));
                    }
                }
                catch (Exception exception)
                {
                    Logger.TrackError(exception, "Failed to get last known location on init");
                    // On an exception or a denied permission, IsGpsFailed is set and null is
                    // returned. Callers then skip the coordinate update and fall back on city
                    // detection.
                    _session.IsGpsFailed = true;
                }
            }
            else
            {
                _session.IsGpsFailed = true;
            }

            return position;
        }

        private async Task HandleAutoDetectFail(Exception exception)
        {
            Logger.TrackError(exception);
            await Task.Run(async () =>
            {
                // Fallback order: the stored selected city, then id 1. For example, with no stored
                // city the app selects city 1.
                var cityId = _dataManager.SelectedCity?.Id ?? 1;
                _session.SelectCity(cityId);
                await _dataManager.SelectCity(cityId);
                NavigateByStatusAsync();
            });
        }
        
        private async void NavigateByStatusAsync()
        {
            // Skips navigation after a config failure, or while another navigation is still
            // running.
            if (IsError || _navigationIsProgress)
            {
                return;
            }

            _navigationIsProgress = true;

            // The status stays NotSet unless a cookie exists and the user model request returns a
            // result.
            var status = UserStatus.NotSet;
            
            if (_dataManager.IsCookieExists())
            {
                var result = await Core.Singletone<TaxiClient>.Instance.GetUserModelAsync();
                if (result != null)
                {
                    _session.UserModel = result;
                    status = result.CurrentStatus;
                }
            }
            
            // Stays empty when no position is stored or the request throws; the start page still
            // opens.
            string generalInfo = "";
            try
            {
                var position = _settings.CurrentPosition; 
                if (position != null)
                {
                    generalInfo = await Core.Singletone<TaxiClient>.Instance.GetGeneralInformation(position.Latitude, position.Longitude);
                }
            }
            catch (Exception e)
            {
                Logger.TrackError(e);                
            }
            
            await PushPageByUserStatus(status, generalInfo);

            // PushPageByUserStatus returns once the page work is queued on the main thread, so the
            // flag is cleared before the pages are actually pushed.
            _navigationIsProgress = false;
        }

        public async Task PushPageByUserStatus(UserStatus status, string generalInfo = "")
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                Page page = null;
                
                // Only NeedShowDeliveryPage adds a page on top; every other status leads to the
                // start page alone.
                switch (status)
                {
                    case UserStatus.NotSet:
                        break;
                    case UserStatus.NeedShowDeliveryPage:
                        page = new DeliveryPage();
                        break;
                }
                
                var navigation = Application.Current.MainPage.Navigation;

                if (page != null)
                {
                    await navigation.PushAsync(page);
                    // WebStartPage is placed below DeliveryPage, so going back from delivery
                    // reaches the start page.
                    navigation.InsertPageBefore(new WebStartPage(generalInfo), page);
                }
                else
                {
                    await navigation.PushAsync(new WebStartPage(generalInfo));
                }
                
                // Removes the bottom page, which was the root before these pushes. For example, a
                // stack of [Loading] becomes [Loading, WebStart, Delivery] and then [WebStart,
                // Delivery].
                navigation.RemovePage(navigation.NavigationStack[0]);
            });
        }
     }
}
