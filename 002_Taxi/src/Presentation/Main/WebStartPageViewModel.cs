/*
 * Drives the main taxi screen. A web view shows either a map page or an order-tracking page,
 * chosen from the user's order status, while native widgets show the pickup and finish addresses,
 * the balance or city, the arrival time and the service tabs. Device location updates and map
 * moves feed CurrentPosition and the saved settings, and TaxiClient turns positions into street
 * addresses. While the page is visible, two cancellable three-second polls run: one refreshes the
 * UserModel, and the other, only when there is no active order, refreshes general information, car
 * time, the located address and the detected city. Assigning User re-evaluates the status,
 * switches the web view URI and starts or stops the general poll. Navigation handlers share the
 * _navigationRequested flag, so a second tap is ignored while a push is in progress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Taxi.Controls.Common;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Extension;
using Taxi.Helpers;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Navigation;
using Taxi.Networking;
using Taxi.Presentation.CargoTaxi;
using Taxi.Presentation.Main;
using Taxi.Presentation.WhereTo;
using Taxi.Resx;
using Taxi.Utilities;
using Taxi.Views;
using Xamarin.Forms;

namespace Taxi.Presentation.Main
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand. Each settable property compares the new value
    /// before storing it, so bindings only hear real changes. Several setters also raise
    /// notifications for computed properties that read the changed value, or call an On...Changed
    /// hook that copies the value into TaxiSession or broadcasts it.
    /// </summary>
    public class WebStartPageViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Age in whole minutes at which UpdateCurrentLocationIfRequired treats the last recorded
        /// location fix as stale and resets the address to the searching label.
        /// </summary>
        private static readonly int MinutesToAutoUpdateLocation = 5;
        /// <summary>
        /// Interval handed to the location client when subscribing to updates, both in the
        /// constructor and in OnAppResume.
        /// </summary>
        private const int MinimumTimeInSeconds = 4;
        /// <summary>
        /// Guard shared by the navigation handlers. It is set before a push and checked first, so
        /// repeated taps are dropped. It is cleared after an awaited push, in OnAppearing, or after
        /// the pay window closes.
        /// </summary>
        private bool _navigationRequested;
        /// <summary>
        /// Set when delivery or cargo taxi is requested without a cookie and the user is sent to
        /// registration. OnAppearing consumes the flag on return and opens the requested page if a
        /// cookie now exists.
        /// </summary>
        private bool _needShowDelivery;
        private bool _needShowCargoTaxi;

        private readonly IGeolocator _locator;
        private readonly TaxiSession _session;
        private readonly SettingsManager _settings;
        private readonly UserDataManager _dataManager;
        private readonly TaxiClient _taxiClient;
        private readonly IAnalytics _analyticsHelper;
        private readonly ILocationApiClient _locationApiClient;
        private readonly IMessenger _messenger;
        private readonly TaxiNavigationStack _navigator;
        private readonly ISpecificPermissions _specificPermissions;

        /// <summary>
        /// Token source of the general-info poll. Its token is also passed to the reverse-geocoding
        /// requests, so stopping the poll aborts those lookups as well. It stays null until the
        /// poll first starts.
        /// </summary>
        private CancellationTokenSource _generalInfoCts;
        /// <summary>
        /// Token source of the user-status poll started in SubscribeForUserInfo and cancelled on
        /// disappearing or, on iOS, on sleep.
        /// </summary>
        private CancellationTokenSource _userInfoCts;

        /// <summary>
        /// Pages opened by this model are held in fields so that their event handlers can be
        /// detached when the event fires, or in OnAppearing for the city page.
        /// </summary>
        private FavoritesAddressPage _favoritesAddressPage;
        private SelectCityPage _selectCityPage;
        private WhereToPage _whereToPage;
        /// <summary>
        /// Last favorite chosen from FavoritesAddressPage. While the map stays within 100 of it,
        /// OnMapMoved keeps the favorite's name instead of reverse-geocoding.
        /// </summary>
        private IPointOfInterest _lastSelectedUserPoint;

        /// <summary>
        /// Tab strip built by UpdateTabs, which puts the taxi tab at index 0. Delivery and cargo
        /// taxi follow when the current city offers them.
        /// </summary>
        public List<TabItem> Tabs
        {
            get => _tabs;
            set
            {
                if (Equals(_tabs, value)) return;
                _tabs = value;
                OnPropertyChanged();
            }
        }

        private List<TabItem> _tabs;
        public Command FeedbackCommand { get; }
        public Command FavoritePageCommand { get; }
        /// <summary>
        /// Bound to the balance/city header. OnIsGpsFailedChanged swaps it between opening the
        /// account menu and opening the city selector, so this property raises a change
        /// notification when the command is replaced.
        /// </summary>
        public Command TopupPageCommand { get => _topupPageCommand;
            set
            {
                if (Equals(_topupPageCommand, value)) return;
                _topupPageCommand = value;
                OnPropertyChanged();
            }
        }

        private Command _topupPageCommand;
        public Command ServicePhoneClickedCommand { get; }
        public Command FindMyLocationCommand { get; }
        public Command ShowMenuCommand { get; }
        public Command DeliveryCommand { get; }
        public Command BonusCommand { get; }
        public ICommand CancelPreliminaryOrderCommand { get; }
        public ICommand WebViewPressedGestureCommand { get; }
        public ICommand WebViewReleasedGestureCommand { get; }
        public ICommand CashbackCommand { get; }
        public ICommand AddAnotherRideCommand { get; }
        public ICommand CargoTaxiButtonCommand { get; }
        public Command CancelOrderCommand { get; }
        public Command WhereToCommand { get; }

        /// <summary>
        /// The order inside the setter matters. OnStatusChanged runs before Status and its
        /// dependants are raised, so Uri and the polling are already switched when bindings re-read
        /// them. OnIsGpsFailedChanged runs because IsGpsFailed depends on IsNoActiveOrder.
        /// OnUserChanged publishes the model last. If Equals reports the same model, none of this
        /// runs.
        /// </summary>
        public UserModel User { get => _user;
            set
            {
                if (Equals(_user, value)) return;
                _user = value;
                OnPropertyChanged(nameof(UserBalance));
                OnPropertyChanged(nameof(UserHasPositiveBalance));
                OnPropertyChanged(nameof(HeaderMode));
                OnPropertyChanged(nameof(IsPaymentCardAttached));
                OnStatusChanged();
                OnPropertyChanged(nameof(Status));
                OnPropertyChanged(nameof(IsNoActiveOrder));
                OnPropertyChanged(nameof(IsStatusInformationVisible));
                OnPropertyChanged(nameof(ShowPreorderInformation));
                OnIsGpsFailedChanged();
                OnPropertyChanged(nameof(IsGpsFailed));
                OnPropertyChanged(nameof(IsCancelButtonVisible));
                OnPropertyChanged(nameof(Orders));
                OnPropertyChanged(nameof(IsDriverInfoVisible));
                OnPropertyChanged(nameof(PreorderInformation));
                OnPropertyChanged(nameof(SearchingUri));
                OnPropertyChanged(nameof(DriverGoingUri));
                OnUserChanged();
                OnPropertyChanged(nameof(User));
            }
        }

        private UserModel _user;
        /// <summary>
        /// Header text. Example: with GPS failed, it shows the city name. Otherwise, a positive
        /// balance of 120 gives "120 ₴"; a non-positive balance with a card gives the card's last
        /// digits; with no card, it gives the Payment label. With no user, it returns an empty
        /// string.
        /// </summary>
        public string UserBalance
        {
            get
            {
                if (IsGpsFailed)
                    return CurrentCity?.Name;

                if (User != null)
                {
                    if (!UserHasPositiveBalance)
                    {
                        if (!IsPaymentCardAttached)
                            return AppResources.Payment;
                        return User?.AttachedCardLastDigits;
                    }

                    return User?.UserBalance + " ₴";
                }
                return string.Empty;
            }
        }
        public bool UserHasPositiveBalance => User?.IsBalancePositive ?? false;
        public bool IsPaymentCardAttached => User?.HasAttachedCard ?? false;

        public UserStatus Status => User?.CurrentStatus ?? UserStatus.NotSet;
        /// <summary>
        /// False while searching for a car or while driver information is visible. It gates the
        /// GPS-failure state, the general-info poll and the status and preorder banners.
        /// </summary>
        public bool IsNoActiveOrder => Status != UserStatus.Search && !IsDriverInfoVisible;

        public bool ShowAdditionalRidePopup
        {
            get => _showAdditionalRidePopup;
            set
            {
                if (_showAdditionalRidePopup == value) return;
                _showAdditionalRidePopup = value;
                OnPropertyChanged();
            }
        }

        private bool _showAdditionalRidePopup;
        /// <summary>
        /// Opened by the menu and account commands; closed when a HideSettingsMessage arrives.
        /// </summary>
        public bool ShowSettings {
            get => _showSettings;
            set
            {
                if (_showSettings == value) return;
                _showSettings = value;
                OnPropertyChanged();
            }
        }

        private bool _showSettings;
        public IList<OrderInfo> Orders => User?.Orders;

        /// <summary>
        /// Example: two orders in any state show driver info. A single order shows it only when it
        /// is in DriverFound, ClientInCar or OrderRequiresFeedback. A null order list hides it.
        /// </summary>
        public bool IsDriverInfoVisible
        {
            get
            {
                if (Orders == null)
                {
                    return false;
                }

                if (Orders.Count > 1)
                {
                    return true;
                }

                return Orders.Any(x => x.CurrentStatus == UserStatus.DriverFound ||
                                       x.CurrentStatus == UserStatus.ClientInCar ||
                                       x.CurrentStatus == UserStatus.OrderRequiresFeedback);
            }
        }
        /// <summary>
        /// Cancel applies to the search phase only. Once driver info shows, for instance with two
        /// orders, the button hides even though Status is still Search.
        /// </summary>
        public bool IsCancelButtonVisible => Status == UserStatus.Search && !IsDriverInfoVisible;

        /// <summary>
        /// The checks run in order. A GPS failure wins unless App.IsAzerVersion is set, then the
        /// card, then the balance. Example: with GPS fine, a card and a non-positive balance, it
        /// gives CardWithMenu. With no card and a positive balance, it gives BalanceWithMenu. With
        /// no card and no positive balance, it gives MenuOnly only when User is null, otherwise
        /// CityWithMenu.
        /// </summary>
        public Taxi.Controls.Common.Mode HeaderMode
        {
            get
            {
                if (IsGpsFailed && !App.IsAzerVersion)
                {
                    return Taxi.Controls.Common.Mode.CityWithMenu;
                }

                if (IsPaymentCardAttached)
                {
                    return UserHasPositiveBalance
                               ? Taxi.Controls.Common.Mode.BalanceWithCardAndMenu
                               : Taxi.Controls.Common.Mode.CardWithMenu;
                }

                if (!UserHasPositiveBalance)
                {
                    return User == null
                               ? Taxi.Controls.Common.Mode.MenuOnly
                               : Taxi.Controls.Common.Mode.CityWithMenu;
                }

                return Taxi.Controls.Common.Mode.BalanceWithMenu;
            }
        }

        /// <summary>
        /// Also raises IsStatusInformationVisible, which needs non-empty text and no active order.
        /// Poll failures set this to an empty string, which hides the banner.
        /// </summary>
        public string StatusInformation
        {
            get => _statusInformation;
            set
            {
                if (string.Equals(_statusInformation, value, StringComparison.Ordinal)) return;
                _statusInformation = value;
                OnPropertyChanged(nameof(IsStatusInformationVisible));
                OnPropertyChanged();
            }
        }

        private string _statusInformation;
        public bool IsStatusInformationVisible => !string.IsNullOrEmpty(StatusInformation) && IsNoActiveOrder;

        /// <summary>
        /// Address loaded by the web view. OnStatusChanged switches it between MapUri, SearchingUri
        /// and DriverGoingUri, and address and finish changes reload MapUri.
        /// </summary>
        public string Uri
        {
            get => _uri;
            set
            {
                if (string.Equals(_uri, value, StringComparison.Ordinal)) return;
                _uri = value;
                OnPropertyChanged();
            }
        }

        private string _uri;
        public string TimeStackTime
        {
            get => _timeStackTime;
            set
            {
                if (string.Equals(_timeStackTime, value, StringComparison.Ordinal)) return;
                _timeStackTime = value;
                OnPropertyChanged();
            }
        }

        private string _timeStackTime;
        public string CarTime
        {
            get => _carTime;
            set
            {
                if (string.Equals(_carTime, value, StringComparison.Ordinal)) return;
                _carTime = value;
                OnPropertyChanged();
            }
        }

        private string _carTime;
        /// <summary>
        /// Holds either the server car time or the ride time the user picked (see
        /// OnRideOnTimeSelected). Each change is copied into the session and broadcast as
        /// CarArrivalTimeMessage.
        /// </summary>
        public string AddressTimeLabel
        {
            get => _addressTimeLabel;
            set
            {
                if (string.Equals(_addressTimeLabel, value, StringComparison.Ordinal)) return;
                _addressTimeLabel = value;
                OnAddressTimeLabelChanged();
                OnPropertyChanged();
            }
        }

        private string _addressTimeLabel;
        public string DeliveryBadgeCount
        {
            get => _deliveryBadgeCount;
            set
            {
                if (string.Equals(_deliveryBadgeCount, value, StringComparison.Ordinal)) return;
                _deliveryBadgeCount = value;
                OnPropertyChanged();
            }
        }

        private string _deliveryBadgeCount;
        /// <summary>
        /// Set through SetTopNativeButtonsVisibility. During a search, OnStatusChanged copies it
        /// into ShowAdditionalRideButton.
        /// </summary>
        public bool IsTopNativeButtonVisible
        {
            get => _isTopNativeButtonVisible;
            private set
            {
                if (_isTopNativeButtonVisible == value) return;
                _isTopNativeButtonVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isTopNativeButtonVisible;
        public bool ShouldShowDeliveryBadge
        {
            get => _shouldShowDeliveryBadge;
            set
            {
                if (_shouldShowDeliveryBadge == value) return;
                _shouldShowDeliveryBadge = value;
                OnPropertyChanged();
            }
        }

        private bool _shouldShowDeliveryBadge;
        public bool ShowAdditionalRideButton
        {
            get => _showAdditionalRideButton;
            set
            {
                if (_showAdditionalRideButton == value) return;
                _showAdditionalRideButton = value;
                OnPropertyChanged();
            }
        }

        private bool _showAdditionalRideButton;
        public bool IsHeaderVisible
        {
            get => _isHeaderVisible;
            private set
            {
                if (_isHeaderVisible == value) return;
                _isHeaderVisible = value;
                OnPropertyChanged();
            }
        }

        private bool _isHeaderVisible = true;
        /// <summary>
        /// OnUserEditedAddressChanged sets this to Gray and OnUserLocationNameChanged sets it to
        /// Black, so whichever of those setters runs last decides the color.
        /// </summary>
        public Color AddressColor
        {
            get => _addressColor;
            set
            {
                if (_addressColor == value) return;
                _addressColor = value;
                OnPropertyChanged();
            }
        }

        private Color _addressColor = Color.FromRgb(1, 1, 1);

        public bool ShowFindLocationButton
        {
            get => _showFindLocationButton;
            set
            {
                if (_showFindLocationButton == value) return;
                _showFindLocationButton = value;
                OnPropertyChanged();
            }
        }

        private bool _showFindLocationButton;
        public bool ShowAddressProgressIndicator
        {
            get => _showAddressProgressIndicator;
            set
            {
                if (_showAddressProgressIndicator == value) return;
                _showAddressProgressIndicator = value;
                OnPropertyChanged();
            }
        }

        private bool _showAddressProgressIndicator;
        public string PreorderInformation => User?.PreorderMessage;

        public bool ShowPreorderInformation => !string.IsNullOrEmpty(PreorderInformation) && IsNoActiveOrder;

        /// <summary>
        /// Raises UserBalance because the header shows the city name on GPS failure.
        /// OnCurrentCityChanged then syncs the session, badge count and tabs, and broadcasts the
        /// city.
        /// </summary>
        public City CurrentCity
        {
            get => _currentCity;
            set
            {
                if (Equals(_currentCity, value)) return;
                _currentCity = value;
                OnPropertyChanged(nameof(UserBalance));
                OnCurrentCityChanged();
                OnPropertyChanged();
            }
        }

        private City _currentCity;
        /// <summary>
        /// While true, the general poll skips FindMyLocation and reverse-geocoded results do not
        /// overwrite the pickup address. The find-location button is shown instead.
        /// </summary>
        public bool UserEditedAddress
        {
            get => _userEditedAddress;
            set
            {
                if (_userEditedAddress == value) return;
                _userEditedAddress = value;
                OnUserEditedAddressChanged();
                OnPropertyChanged();
            }
        }

        private bool _userEditedAddress;
        public string UserLocationName
        {
            get => _userLocationName;
            set
            {
                if (string.Equals(_userLocationName, value, StringComparison.Ordinal)) return;
                _userLocationName = value;
                OnUserLocationNameChanged();
                OnPropertyChanged();
            }
        }

        private string _userLocationName;
        public string FinishLocationName
        {
            get => _finishLocationName;
            set
            {
                if (string.Equals(_finishLocationName, value, StringComparison.Ordinal)) return;
                _finishLocationName = value;
                OnFinishLocationNameChanged();
                OnPropertyChanged();
            }
        }

        private string _finishLocationName;
        /// <summary>
        /// Raw device fix from location updates. FindMyLocation sets it to null when geolocation is
        /// unavailable, and OnAppSleep sets it to null during an active order. A change
        /// re-evaluates GPS failure, the header command and the header text.
        /// </summary>
        public Position CurrentPosition
        {
            get => _currentPosition;
            private set
            {
                if (Equals(_currentPosition, value)) return;
                _currentPosition = value;
                OnIsGpsFailedChanged();
                OnPropertyChanged(nameof(IsGpsFailed));
                OnPropertyChanged(nameof(UserBalance));
                OnPropertyChanged(nameof(HeaderMode));
                OnPropertyChanged();
            }
        }

        private Position _currentPosition;
        /// <summary>
        /// A missing or invalid fix counts as failed only when there is no active order. While an
        /// order is active, this is false whatever the position.
        /// </summary>
        public bool IsGpsFailed => (CurrentPosition == null || !CurrentPosition.IsValid()) && IsNoActiveOrder;

        /// <summary>
        /// OnAppearing resets this to 0, so returning from delivery or cargo taxi re-selects the
        /// taxi tab without triggering navigation.
        /// </summary>
        public int SelectedTabIndex
        {
            get => _selectedTabIndex;
            set
            {
                if (_selectedTabIndex == value) return;
                _selectedTabIndex = value;
                OnSelectedTabIndexChanged();
                OnPropertyChanged();
            }
        }

        private int _selectedTabIndex;

        public bool ShowTabs
        {
            get => _showTabs; 
            set
            {
                if (_showTabs == value) return;
                _showTabs = value;
                OnPropertyChanged();
            }
        }

        private bool _showTabs = true;
     
        public string MapUri
        {
            get
            {
                var uri = "https://" + _session.Domain + "/root//mainmap/?lang=" + UiUtilities.GetDeviceLanguageCode() +
                          UiUtilities.GetPlatformUriParameter();

                if (_dataManager.IsRegistered) uri += "&cookie=" + _dataManager.Cookie;

                // A favorite address held in the session takes precedence over the last saved
                // device position.
                var startPosition = _session.FavoriteAddress?.PointPosition() ?? _settings.CurrentPosition;

                if (startPosition != null && startPosition.IsValid())
                {
                    uri += "&coox=" + CultureHelper.DoubleToString(startPosition.Latitude);
                    uri += "&cooy=" + CultureHelper.DoubleToString(startPosition.Longitude);
                }

                var finishPosition = _settings.FinishPosition;
                if (finishPosition != null && finishPosition.IsValid())
                {
                    uri += "&finx=" + CultureHelper.DoubleToString(finishPosition.Latitude);
                    uri += "&finy=" + CultureHelper.DoubleToString(finishPosition.Longitude);
                }

                var deviceToken = _dataManager.DeviceToken;
                if (deviceToken != null)
                    uri += "&devicetoken=" + deviceToken;

                return uri;
            }
        }

        /// <summary>
        /// Private, but still raised by the User setter. Both this URI and DriverGoingUri are built
        /// for the current order id and are loaded by OnStatusChanged.
        /// </summary>
        private string SearchingUri =>
            TaxiQueryBuilder.OrderSearchUriMult(_session.Domain, User?.CurrentOrderId);

        private string DriverGoingUri => TaxiQueryBuilder.OrderDriverGoingUri(_session.Domain, User?.CurrentOrderId);

        /// <summary>
        /// Wires shared singletons, commands, location updates and messenger subscriptions, then
        /// applies the cached city, position and user. Those assignments already run their change
        /// hooks during construction.
        /// </summary>
        public WebStartPageViewModel(IMessenger messenger = null, string initialGeneralInfo = "")
        {
            _session = TaxiSession.Instance;
            _settings = SettingsManager.Instance;
            _dataManager = UserDataManager.Instance;
            _analyticsHelper = DependencyService.Get<IAnalytics>();
            _taxiClient = TaxiClient.Instance;
            _navigator = TaxiNavigationStack.Instance;
            // A messenger can be injected; without one, a FormsMessenger is created. The
            // CurrentCity setter below already sends through it, so it must be set first.
            _messenger = messenger ?? new FormsMessenger();
            _specificPermissions = DependencyService.Get<ISpecificPermissions>();
            _locator = CrossGeolocator.Current;
            _locator.DesiredAccuracy = 25;
            _locationApiClient = new LocationApiClient(_locator);

            // Shown until the first general-info poll replaces it.
            StatusInformation = initialGeneralInfo;
            // Goes through the setter, which writes the city back to the session, builds the tabs
            // and sends CityChangedMessage.
            CurrentCity = _session.CurrentCity;
            ServicePhoneClickedCommand = new Command(CallService);
            FavoritePageCommand = new Command(OnFavoritesCommand);
            // Default header action. OnIsGpsFailedChanged below replaces it with the city selector
            // when there is no usable fix.
            TopupPageCommand = new Command(OnAccountClicked);
            FindMyLocationCommand = new Command(() => FindMyLocation(true, true));
            ShowMenuCommand = new Command(OnShowMenu);
            DeliveryCommand = new Command(() => OnDelivery());
            CancelPreliminaryOrderCommand = new Command(() => OnCancelPreliminaryOrderClicked());
            WebViewPressedGestureCommand = new Command(OnWebViewPressed);
            WebViewReleasedGestureCommand = new Command(OnWebViewReleased);
            AddAnotherRideCommand = new Command(OnAddAnotherRideClicked);
            CancelOrderCommand = new Command(() => OnCancelOrderClicked(User?.CurrentOrderId));
            CargoTaxiButtonCommand = new Command(OnCargoTaxiClicked);
            WhereToCommand = new Command(OnWhereToClicked);

            ShowAppRaterIfNeeded();

            // The setter only reacts to a change. OnIsGpsFailedChanged is therefore called
            // explicitly, so the header command and session flag are set even when the saved
            // position equals the initial null.
            CurrentPosition = _settings.CurrentPosition;
            OnIsGpsFailedChanged();
            // Assigning the cached model runs OnStatusChanged, which picks the first web view URI
            // and may start the general poll.
            User = _session.UserModel;
            // Still needed when the session city is null: the CurrentCity setter then saw no
            // change and did not build the tabs.
            UpdateTabs(CurrentCity);

            _locationApiClient.SubscribeForUpdates(MinimumTimeInSeconds, OnUserLocationUpdated);

            // Cache and logout messages are marshalled to the main thread because they assign
            // User, which drives bindings and the web view URI. The settings and ride-time
            // handlers run on the sender's thread.
            _messenger.Subscribe<UserModelChangedInCache>(this, (s, m) =>
                                                                    Device.BeginInvokeOnMainThread(() => User = _session.UserModel));
            _messenger.Subscribe<LoggedOutMessage>(this,
                                                   (s, m) => Device.BeginInvokeOnMainThread(() => User = null));
            _messenger.Subscribe<CancelOrderMessage>(this,
                                                     (s, m) => Device.BeginInvokeOnMainThread(() =>
                                                                                                  OnCancelOrderClicked(m.OrderId, m.ManualCancel)));
            _messenger.Subscribe<HideSettingsMessage>(this,
                                                      (sender, message) =>
                                                      {
                                                          ShowSettings = false;
                                                      });
            _messenger.Subscribe<RideOnTimeSelected>(this,
                                                     (sender, message) => OnRideOnTimeSelected(message.Selected));
            _messenger.Subscribe<SuccessfulRideRequestMessage>(this, (sender, message) => OnRideRequestSuccess());
        }

        /// <summary>
        /// Example: a city with EnableDelivery and a CargoTaxi value yields three tabs (Taxi,
        /// DeliveryLink, CargoTaxiName), and ShowTabs is true. A null city yields only the Taxi
        /// tab, and ShowTabs is false.
        /// </summary>
        private void UpdateTabs(City currentCity)
        {
            List<TabItem> tabItems = new List<TabItem> {new TabItem() {Title = AppResources.Taxi, IsSelected = true}};
            if (currentCity?.EnableDelivery == true)
            {
                tabItems.Add(new TabItem() {Title = currentCity?.DeliveryLink});
            }
            if (!string.IsNullOrEmpty(currentCity?.CargoTaxi))
            {
                tabItems.Add(new TabItem() {Title = currentCity?.CargoTaxiName});   
            }
            Tabs = tabItems;
            ShowTabs = Tabs.Count > 1;
        }

        /// <summary>
        /// Public so the constructor can call it directly. On failure, it points the header at the
        /// city selector (except for App.IsAzerVersion) and shows the city bounds on the map.
        /// Otherwise it restores the account action. The result is always mirrored into the
        /// session.
        /// </summary>
        public void OnIsGpsFailedChanged()
        {
            if (IsGpsFailed)
            {
                if (!App.IsAzerVersion)
                {
                    TopupPageCommand = new Command(OnCitySelectorClicked);
                }

                ShowCityBounds(CurrentCity);
            }
            else
            {
                TopupPageCommand = new Command(OnAccountClicked);
            }
            _session.IsGpsFailed = IsGpsFailed;
        }

        /// <summary>
        /// Keeps the session city, delivery badge count and tabs consistent with CurrentCity, then
        /// notifies other subscribers through CityChangedMessage.
        /// </summary>
        protected void OnCurrentCityChanged()
        {
            _session.CurrentCity = CurrentCity;
            DeliveryBadgeCount = CurrentCity?.DeliveryCount;
            UpdateTabs(CurrentCity);
            _messenger.Send(new CityChangedMessage(CurrentCity));
        }

        /// <summary>
        /// Mirrors the flag into the session. The find-location button is only offered while the
        /// address is user-edited.
        /// </summary>
        protected void OnUserEditedAddressChanged()
        {
            _session.UserEditedAddress = UserEditedAddress;
            ShowFindLocationButton = UserEditedAddress;
            AddressColor = Color.Gray;
        }

        /// <summary>
        /// Each new pickup name re-evaluates the session's address criteria and broadcasts whether
        /// an order can be made.
        /// </summary>
        protected void OnUserLocationNameChanged()
        {
            _session.UserLocationName = UserLocationName;
            AddressColor = Color.Black;
            CanMakeOrder(!_session.NoAddressCriteria());
        }

        protected void OnFinishLocationNameChanged()
        {
            _session.FinishLocationName = FinishLocationName;
            // Clearing the finish name also clears the saved finish coordinates, so MapUri stops
            // adding finx and finy.
            if (string.IsNullOrEmpty(FinishLocationName)) _settings.UpdateFinishCoordinates(null);
        }

        /// <summary>
        /// Maps the tab index onto navigation. Index 0 does nothing beyond selection. Index 1 opens
        /// delivery when the city enables it. Any other positive index opens cargo taxi. Example:
        /// with delivery disabled, the cargo tab sits at index 1 and goes to the else branch.
        /// </summary>
        protected void OnSelectedTabIndexChanged()
        {
            TabItem selectedTab = Tabs[SelectedTabIndex];
            // Selection is matched by title, so tabs sharing a title are highlighted together.
            Tabs.ForEach(x => x.IsSelected = selectedTab.Title == x.Title);
            if (SelectedTabIndex > 0)
            {
                if (CurrentCity.EnableDelivery && SelectedTabIndex == 1)
                {
                    OnDelivery();
                }
                else
                {
                    OnCargoTaxiClicked();
                }
            }
        }

        protected void OnAddressTimeLabelChanged()
        {
            _session.CarArrivalTime = AddressTimeLabel;

            _messenger?.Send(new CarArrivalTimeMessage(AddressTimeLabel), this);
        }
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs each time the page becomes visible. It refreshes state, handles deep links and
        /// pending navigation, and then starts the polls. The pending delivery and cargo branches
        /// return early, which skips the polls, the analytics event and the permission requests.
        /// </summary>
        public async void OnAppearing()
        {
            SelectedTabIndex = 0;
            User = _session.UserModel;
            DeliveryBadgeCount = CurrentCity?.DeliveryCount;
            // MapUri is only loaded when the web view is empty, so a tracking page already loaded
            // stays in place across appearances.
            if (Uri == "about:blank" || Uri == null) Uri = MapUri;
            // Re-enables navigation after returning from any pushed page, including delivery,
            // which never clears the flag itself.
            _navigationRequested = false;

            CheckIfLaunchedFromDeepLink();

            CanMakeOrder(!_session.NoAddressCriteria());

            // The user may have gone back from the city selector without choosing a city, so its
            // handler is detached here.
            if (_selectCityPage != null)
            {
                _selectCityPage.CitySelected -= OnCitySelected;
                _selectCityPage = null;
            }

            if (_needShowDelivery)
            {
                _needShowDelivery = false;
                if (_dataManager.IsCookieExists())
                {
                    _navigator.PushPageAsync(new DeliveryPage());
                    return;
                }
            }

            if (_needShowCargoTaxi)
            {
                _needShowCargoTaxi = false;
                if (_dataManager.IsCookieExists())
                {
                    _navigator.PushPageAsync(new CargoTaxiPage(CurrentCity?.CargoTaxi, CurrentPosition));
                    return;
                }
            }

            // The delivery badge is hidden once the delivery page has been visited or the count is
            // zero.
            ShouldShowDeliveryBadge = IsDeliveryBadgeCountValid();
            ShowWhatsNewIfNeeded();
            UpdateCurrentLocationIfRequired();
            SubscribeForUserInfo();
            // The general poll only runs without an active order. The status poll runs regardless
            // and stops it when an order starts.
            if (IsNoActiveOrder)
            {
                SubscribeForGeneralInfo();
            }

            _analyticsHelper.TrackEvent("32aara");
            // Permission prompts run only on the first appearance after a cold start. On iOS, the
            // Siri and tracking requests follow, with a one-second pause between them.
            if (_session.IsColdStart)
            {
                _session.IsColdStart = false;
                await _specificPermissions.RequestNotificationsPermission();
                if (Device.RuntimePlatform == Device.iOS)
                {
                    await _specificPermissions.RequestSiriPermission();
                    await Task.Delay(1000);
                    await _specificPermissions.RequestTrackingPermission();
                }
            }
        }

        /// <summary>
        /// Both polls stop while the page is hidden. OnAppearing starts them again.
        /// </summary>
        public void OnDisappearing()
        {
            UnsubscribeFromGeneralInfo();
            UnsubscribeFromUserInfo();
        }

        /// <summary>
        /// On iOS, the polls stop on sleep. On every platform, location updates stop. During an
        /// active order, the position is cleared and the pickup shows the searching label.
        /// </summary>
        public void OnAppSleep()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                UnsubscribeFromGeneralInfo();
                UnsubscribeFromUserInfo();
            }
            _locationApiClient.UnsubscribeFromUpdates();

            if (!IsNoActiveOrder)
            {
                CurrentPosition = null;
                UserLocationName = AppResources.WebStartPageSearchLabel;
            }
        }

        /// <summary>
        /// Mirrors OnAppSleep. iOS resumes both polls (the general one only without an active
        /// order) and re-checks deep links unless a navigation is running. Every platform re-checks
        /// location age, resubscribes to updates and checks for a pending Telegram confirmation.
        /// </summary>
        public void OnAppResume()
        {
            if (Device.RuntimePlatform == Device.iOS)
            {
                SubscribeForUserInfo();

                if (!_navigationRequested)
                {
                    CheckIfLaunchedFromDeepLink();
                }

                if (IsNoActiveOrder)
                {
                    SubscribeForGeneralInfo();
                }
            }

            UpdateCurrentLocationIfRequired();
            _locationApiClient.SubscribeForUpdates(MinimumTimeInSeconds, OnUserLocationUpdated);
            CheckForPendingTelegramConfirmation();
        }

        /// <summary>
        /// When a ride time was chosen in settings, the label shows it as two-digit hours and
        /// minutes, for example 09:05. Otherwise it falls back to the last server car time.
        /// </summary>
        public void OnRideOnTimeSelected(bool selected)
        {
            if (selected && _settings.TimeSelected)
            {
               
                AddressTimeLabel =  _settings.CarTime.ToString(@"hh\:mm");
            }
            else AddressTimeLabel = CarTime;
        }


        /// <summary>
        /// Called once the web view finishes loading. With a valid saved position, the map is
        /// centred on it. Otherwise the city bounds are shown and the address is marked as
        /// user-edited, so the general poll does not start FindMyLocation.
        /// </summary>
        public void OnWebViewLoadingFinished()
        {
            var position = _settings.CurrentPosition;
            if (position != null && position.IsValid())
            {
                MoveMapToPosition(position);
            }
            else
            {
                ShowCityBounds(CurrentCity);
                UserLocationName = AppResources.WebStartPageFindAddressLabel;
                UserEditedAddress = true;
            }
        }

        /// <summary>
        /// Opens favorites modally. UserEditedAddress is set first so the poll does not overwrite
        /// the address while the page is open. SearchPointPositionReceived handles the result.
        /// </summary>
        private async void OnFavoritesCommand(object obj)
        {
            if (_navigationRequested)
            {
                return;
            }
            
            _navigationRequested = true;
            UserEditedAddress = true;
            _favoritesAddressPage = new FavoritesAddressPage();
            _favoritesAddressPage.ItemSelected += SearchPointPositionReceived;
            await _navigator.PushModalAsync(_favoritesAddressPage);
            _navigationRequested = false;
        }

        private void OnAccountClicked(object obj)
        {
            ShowSettings = true;
            _messenger.Send(new MenuNavigationMessage(SettingsSideMenu.MenuItemType.ACCOUNT_AND_CARDS_WITHOUT_ANIMATION));
        }

        /// <summary>
        /// The additional-ride button needs the top buttons visible and a status of Search,
        /// DriverFound or ClientInCar.
        /// </summary>
        public void SetTopNativeButtonsVisibility(bool visible)
        {
            IsTopNativeButtonVisible = visible;
            ShowAdditionalRideButton = visible && new[]
                                            {
                                                UserStatus.Search,
                                                UserStatus.DriverFound,
                                                UserStatus.ClientInCar
                                            }.Contains(Status);
        }

        /// <summary>
        /// Same rule as SetTopNativeButtonsVisibility, but driven by header visibility.
        /// </summary>
        public void SetTopNativeWidgetsVisibility(bool visible)
        {
            IsHeaderVisible = visible;
            ShowAdditionalRideButton = visible && new[]
                                           {
                                               UserStatus.Search,
                                               UserStatus.DriverFound,
                                               UserStatus.ClientInCar
                                           }.Contains(Status);
        }

        /// <summary>
        /// Opens the city selector while GPS has failed. The chosen city arrives in OnCitySelected.
        /// </summary>
        private async void OnCitySelectorClicked(object obj)
        {
            if (_navigationRequested)
            {
                return;
            }
            
            _navigationRequested = true;
            _selectCityPage = new SelectCityPage();
            _selectCityPage.CitySelected += OnCitySelected;
            await _navigator.PushAsync(_selectCityPage);
            _navigationRequested = false;
        }

        /// <summary>
        /// Detaches the handler and pops the selector before anything else, so a null city simply
        /// returns to the map.
        /// </summary>
        private async void OnCitySelected(object sender, CitySelectedEventArgs args)
        {
            _selectCityPage.CitySelected -= OnCitySelected;
            _selectCityPage = null;
            await _navigator.PopAsync();

            var city = args.City;
            if (city == null)
            {
                return;
            }

            // The city is selected through the data manager before CurrentCity changes. The
            // CurrentCity setter then updates the session, tabs and messenger.
            await _dataManager.SelectCity(city.Id);
            CurrentCity = city;
            // Stores latitude 0 and longitude 0 with accuracy 1 as the saved coordinates,
            // replacing the old city's position before the new city's bounds are shown.
            _settings.UpdateCoordinates(new Position {Latitude = 0, Longitude = 0, Accuracy = 1});
            UserLocationName = AppResources.WebStartPageFindAddressLabel;
            ShowCityBounds(CurrentCity);
        }

        /// <summary>
        /// The timestamp written here is what UpdateCurrentLocationIfRequired ages. When the user
        /// model asks for coordinates, sending them to the web view runs off the calling thread.
        /// </summary>
        private void OnUserLocationUpdated(Position position)
        {
            _dataManager.LastKnownLocationTimestampInSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            CurrentPosition = position;
            if (User?.ShouldSendUserCoos ?? false)
                Task.Run(() => { TrySendPosition(position); });
        }

        /// <summary>
        /// Locates the user and reverse-geocodes the fix into the pickup address. byUser resets the
        /// address state first and reloads the map. showLoading only controls the progress
        /// indicator, which is always cleared at the end.
        /// </summary>
        private async void FindMyLocation(bool byUser = false, bool showLoading = false)
        {
            ShowAddressProgressIndicator = showLoading;
            ShowFindLocationButton = false;

            // Drops any favorite, so MapUri and later lookups use the device position.
            _session.FavoriteAddress = null;
            if (byUser)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserEditedAddress = false;
                    UserLocationName = AppResources.WebStartPageSearchLabel;
                    FinishLocationName = string.Empty;
                    Uri = MapUri;
                });
            }

            var position = CurrentPosition;
            // With geolocation off, or with no fix on a user request, the position is cleared and
            // the user is asked to enter the address.
            if (!_locationApiClient.IsGeolocationEnabled() || (position == null && byUser))
            {
                CurrentPosition = null;
                // A null _generalInfoCts means general-info polling never started (the page opened
                // with an active order), which counts as not cancelled.
                if (!(_generalInfoCts?.IsCancellationRequested ?? false))
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        UserLocationName = AppResources.WebStartPageFindAddressLabel;
                        UserEditedAddress = true;
                        await _navigator.DisplayAlertAsync(header: "",
                                                           AppResources.cant_determine_addr,
                                                           AppResources.DialogOk);
                    });
                }

            }
            else
            {
                // The lookup uses the general-poll token, so it is abandoned when that poll stops.
                var address = await Task.Run(async () =>
                {
                    return await _taxiClient.GetAddressWithPositionAsync(position, _generalInfoCts?.Token);
                });

                if (address != null)
                {
                    var finalPosition = address.Position;
                    // A user edit made while the lookup ran wins. The result is then ignored.
                    if (!UserEditedAddress)
                    {
                        MoveMapToPosition(finalPosition);

                        if (address.ContainsAddress)
                        {
                            Device.BeginInvokeOnMainThread(() => UserLocationName = address.Address);
                        }

                        _settings.UpdateCoordinates(finalPosition);
                        // If the geocoded position differs from the raw fix, the map is treated as
                        // moved by the client.
                        if (!CultureHelper.AboutEqual(finalPosition, position))
                        {
                            _settings.ClientMovedMap = true;
                        }
                    }
                }
            }

            ShowAddressProgressIndicator = false;
        }


        /// <summary>
        /// Touching the map while a finish address is set and no order is active marks the pickup
        /// as user-edited.
        /// </summary>
        public void OnWebViewPressed()
        {
            if (IsNoActiveOrder && !string.IsNullOrEmpty(FinishLocationName))
                UserEditedAddress = true;
        }

        public void OnWebViewReleased()
        {
        }


        /// <summary>
        /// Called when the user moves the map. It does nothing while a finish address is set.
        /// Otherwise it updates the pickup name and always saves the new position with
        /// ClientMovedMap set.
        /// </summary>
        public async void OnMapMoved(Position position)
        {
            if (!string.IsNullOrEmpty(FinishLocationName))
                return;

            // A move of more than 100 from the last chosen favorite, or with no favorite at all,
            // forgets the favorite and reverse-geocodes the new centre. A smaller move keeps the
            // favorite's name.
            if (NeedUpdateAddress(_lastSelectedUserPoint, position))
            {
                UserEditedAddress = true;
                _lastSelectedUserPoint = null;
                _session.FavoriteAddress = null;

                var address = await Task.Run(async () => { return await _taxiClient.GetAddressWithPositionAsync(position, _generalInfoCts?.Token); });
                if (address != null && address.ContainsAddress)
                    UserLocationName = address.Address;
            }
            else
            {
                UserLocationName = _lastSelectedUserPoint.Name;
            }

            _settings.ClientMovedMap = true;
            _settings.UpdateCoordinates(position);
        }

        /// <summary>
        /// Returns true when the favorite has no usable coordinates. Any exception while reading
        /// its position also returns true, so the address is looked up again.
        /// </summary>
        private bool NeedUpdateAddress(IPointOfInterest userPoint, Position position)
        {
            if (userPoint == null || position == null)
                return true;

            try
            {
                double lat = userPoint.PointPosition().Latitude;
                double lon = userPoint.PointPosition().Longitude;
                return CooUtils.HaversineInM(position.Latitude, position.Longitude, lat, lon) > 100;
            }
            catch { return true; }
        }

        private void SubscribeForUserInfo()
        {
            // The subscription is kept only while a live, uncancelled source exists. Both null and
            // cancelled sources lead to a fresh one.
            if (_userInfoCts?.IsCancellationRequested == false)
            {
                return; // nothing to do, already subscribed
            }

            _userInfoCts = new CancellationTokenSource();
            var cancellationToken = _userInfoCts.Token;
            // The token is captured locally, so a later replacement of _userInfoCts does not
            // affect this loop.
            TaskUtils.Repeat(periodInSeconds: 3, async () => { await GetUserStatusAsync(cancellationToken); }, cancellationToken);
        }

        private void UnsubscribeFromUserInfo()
        {
            _userInfoCts?.Cancel(throwOnFirstException: false);
        }

        private void SubscribeForGeneralInfo()
        {
            // Same pattern as SubscribeForUserInfo: only a live, uncancelled source blocks a
            // restart.
            if (_generalInfoCts?.IsCancellationRequested == false)
            {
                return; // nothing to do, already subscribed
            }

            _generalInfoCts = new CancellationTokenSource();
            var cancellationToken = _generalInfoCts.Token;
            TaskUtils.Repeat(periodInSeconds: 3, async () => { await GetGeneralInfoAndUpdateUi(cancellationToken); }, cancellationToken);
        }

        private void UnsubscribeFromGeneralInfo()
        {
            _generalInfoCts?.Cancel(throwOnFirstException: false);
        }

        /// <summary>
        /// One tick of the general poll. Info and car-time requests start together. FindMyLocation
        /// runs alongside them without being awaited, unless the user edited the address. City
        /// auto-detection waits until both requests finish.
        /// </summary>
        private async Task GetGeneralInfoAndUpdateUi(CancellationToken cancellationToken)
        {
            var getGeneralInfoTask = GetGeneralInformationAndUpdateUiAsync(cancellationToken);
            var getCarTimeTask = GetCarTimeAndUpdateUiAsync(cancellationToken);

            if (!UserEditedAddress)
            {
                // The progress indicator only shows when the session has no usable address yet.
                var showLoading = _session.NoAddressCriteria();
                FindMyLocation(showLoading: showLoading);
            }

            await getGeneralInfoTask;
            await getCarTimeTask;
            AutoUpdateCity();
        }

        /// <summary>
        /// Asks for confirmation unless withoutConfirmation is set. On success, the user is
        /// replaced by a model with no order, no orders and no preorder. Any failure shows the
        /// request-error alert.
        /// </summary>
        private async void OnCancelPreliminaryOrderClicked(bool withoutConfirmation = false)
        {
            if (!withoutConfirmation)
            {
                if (!await Application.Current.MainPage.DisplayAlert("", AppResources.really_cancel_order, AppResources.DialogOk, AppResources.DialogCancel))
                {
                    return;
                }
            }

            try
            {
                await TaxiClient.Instance.CancelPreliminaryOrder();
                // A new instance is assigned rather than editing User, so the setter sees a change
                // and re-runs status handling.
                User = new UserModel(User)
                       {
                           Status = UserStatus.NoOrder,
                           Orders = new List<OrderInfo>(),
                           PreorderId = null,
                           PreorderMessage = ""
                       };
            }
            catch (Exception exception)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }

        /// <summary>
        /// Picks the city containing the saved position from the session's city list. The
        /// CurrentCity setter only reacts when the result differs.
        /// </summary>
        private void AutoUpdateCity()
        {
            if (_settings.IsCurrentPositionValid())
            {
                var currentPosition = _settings.CurrentPosition;
                CurrentCity = LocationHelper.AutoDetectCity(_session.Cities, currentPosition.Latitude, currentPosition.Longitude);
            }
        }

        /// <summary>
        /// Publishes a non-null user to the session and messenger. A null user, as on logout,
        /// leaves the session model untouched.
        /// </summary>
        protected void OnUserChanged()
        {
            var user = User;
            if (user == null) return;

            _session.UserModel = user;
            _messenger.Send(new UserChangedMessage(user));

            if (_dataManager.HasPendingTelegramConfirmation)
            {
                CheckIfTelegramConfirmed(user);
            }
        }

        /// <summary>
        /// Applies the current status to the web view and polling. Without an order, the map loads
        /// and the general poll resumes. Searching shows the search page. DriverFound and
        /// ClientInCar show the driver page. Feedback shows the map. The general poll stops in all
        /// three order-related cases. Exceptions are swallowed so a status update never throws out
        /// of the User setter.
        /// </summary>
        protected void OnStatusChanged()
        {
            try
            {
                switch (Status)
                {
                    case UserStatus.NotSet:
                    case UserStatus.NoOrder:
                    case UserStatus.NeedShowDeliveryPage:
                        {
                            Uri = MapUri;
                            // A null or cancelled source means the general poll is not running.
                            if (_generalInfoCts?.IsCancellationRequested ?? true) 
                                SubscribeForGeneralInfo();
                            UserEditedAddress = false;
                            CanMakeOrder(!_session.NoAddressCriteria());
                            break;
                        }
                    // The pickup is reset to the searching label, so it is looked up again after
                    // the search ends.
                    case UserStatus.Search:
                        {
                            UserEditedAddress = false;
                            UserLocationName = AppResources.WebStartPageSearchLabel;
                            Uri = SearchingUri;
                            UnsubscribeFromGeneralInfo();
                            break;
                        }
                    case UserStatus.DriverFound:
                    case UserStatus.ClientInCar:
                        {
                            Uri = DriverGoingUri;
                            UnsubscribeFromGeneralInfo();
                            break;
                        }
                    case UserStatus.OrderRequiresFeedback:
                        {
                            Uri = MapUri;
                            UnsubscribeFromGeneralInfo();
                            break;
                        }
                    // Only shows the server message; the URI and polling stay as they were.
                    case UserStatus.MessageForClient:
                        {
                            _navigator.DisplayAlert("", User?.ServiceMessage, AppResources.DialogOk);
                            break;
                        }
                }

                // Outside a search, the button shows for DriverFound and ClientInCar. During a
                // search, it follows the top-button visibility.
                if (Status != UserStatus.Search)
                {
                    ShowAdditionalRideButton =
                        new[] { UserStatus.DriverFound, UserStatus.ClientInCar }.Contains(Status);
                }
                else
                {
                    ShowAdditionalRideButton = IsTopNativeButtonVisible;
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Requires a non-null User. The status is changed on the current model, which is then
        /// assigned back through the setter.
        /// </summary>
        protected void UpdateUserStatus(UserStatus newStatus)
        {
            var user = User;
            user.Status = newStatus;
            User = user;
        }

        /// <summary>
        /// Runs from OnUserChanged while a confirmation is pending. The Telegram notification type
        /// is chosen only if the fresh model shows Telegram linked. The pending flag is cleared in
        /// both cases.
        /// </summary>
        private void CheckIfTelegramConfirmed(UserModel userModel)
        {
            if (userModel.HasTelegram)
            {
                _settings.NotificationType = NotificationType.TelegramBot;
            }
            else
            {
                _navigator.DisplayAlert("", AppResources.TelegramNotificationOptionNotConfirmed, AppResources.DialogOk);
            }

            _dataManager.HasPendingTelegramConfirmation = false;
        }

        /// <summary>
        /// Fetches the general banner text for the saved position. Any exception clears the banner
        /// rather than leaving stale text.
        /// </summary>
        private async Task GetGeneralInformationAndUpdateUiAsync(CancellationToken? token = null)
        {
            try
            {
                var position = _settings.CurrentPosition;
                StatusInformation =
                    await TaxiClient.Instance.GetGeneralInformation(position.Latitude, position.Longitude, token);
            }
            catch (Exception)
            {
                StatusInformation = "";
            }
        }

        /// <summary>
        /// Updates CarTime, and also the label unless the user picked a ride time. On failure, both
        /// are cleared under the same condition, so a chosen time is never replaced.
        /// </summary>
        private async Task GetCarTimeAndUpdateUiAsync(CancellationToken? token = null)
        {
            try
            {
                var position = _settings.CurrentPosition;

                CarTime = await TaxiClient.Instance.GetCarTime(position.Latitude, position.Longitude, token);

                if (!_settings.TimeSelected)
                    AddressTimeLabel = CarTime;
            }
            catch (Exception)
            {
                if (!_settings.TimeSelected)
                    AddressTimeLabel = CarTime = "";
            }
        }

        /// <summary>
        /// Skipped when no cookie exists. A returned model is applied on the main thread, which
        /// triggers all status handling. Errors and null results keep the current user.
        /// </summary>
        private async Task GetUserStatusAsync(CancellationToken token)
        {
            if (!_dataManager.IsCookieExists())
            {
                return;
            }

            try
            {
                var userModel = await TaxiClient.Instance.GetUserModelAsync(token);
                if (userModel != null)
                {
                    Device.BeginInvokeOnMainThread(() => User = userModel);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Consumes the session deep link once. The link is invalidated whatever its type,
        /// including invalid order links that match no case.
        /// </summary>
        private void CheckIfLaunchedFromDeepLink()
        {
            if (_session.DeepLink == null)
            {
                return;
            }

            switch (_session.DeepLink)
            {
                case OrderDeepLink orderDeepLink when orderDeepLink.IsValid:
                    ProcessOrderDeepLink(orderDeepLink);
                    break;
                case PromocodeDeepLink promocodeDeepLink:
                    ProcessPromocodeDeepLink(promocodeDeepLink);
                    break;
                case DeliveryDeepLink deliveryDeepLink:
                    ProcessDeliveryDeepLink(deliveryDeepLink);
                    break;
                case RestaurantUniversalLink restaurantUniversalLink:
                    ProcessDeliveryDeepLink(restaurantUniversalLink);
                    break;
            }

            _session.InvalidateDeepLink();
        }

        /// <summary>
        /// Applies car type and promo code at once. The start and finish addresses are resolved in
        /// the background, and a failure clears the finish name. The map moves to the start
        /// immediately, and OnMapMoved saves it as the pickup position.
        /// </summary>
        private void ProcessOrderDeepLink(OrderDeepLink deepLink)
        {
            _settings.TrySetCarType(deepLink);
            if (deepLink.Promocode != null)
            {
                _settings.PromoCode = deepLink.Promocode;
            }

            var startPosition = deepLink.Start;
            var finishPosition = deepLink.Finish;

            Task.Run(async () =>
            {
                try
                {
                    var address = await _session.GetAddressFromCoordinatesAsync(
                                      startPosition.Latitude,
                                      startPosition.Longitude,
                                      startPosition.Accuracy,
                                      token: _generalInfoCts?.Token);
                    UserLocationName = address;
                    if (deepLink.Finish != null)
                    {
                        address = await _session.GetAddressFromCoordinatesAsync(
                                      finishPosition.Latitude,
                                      finishPosition.Longitude,
                                      finishPosition.Accuracy,
                                      token: _generalInfoCts?.Token);
                        FinishLocationName = address;
                    }
                }
                catch (Exception)
                {
                    FinishLocationName = string.Empty;
                }
            });
            // OnMapMoved returns early if a finish name is already set, so the start position is
            // only saved when no finish exists.
            MoveMapToPosition(startPosition.Position);
            OnMapMoved(startPosition.Position);
        }

        private void ProcessPromocodeDeepLink(PromocodeDeepLink deepLink)
        {
            if (deepLink.IsValid && !string.IsNullOrEmpty(deepLink.Promocode))
            {
                _messenger.Send(new ApplyPromocodeMessage(deepLink.Promocode));
            }
        }

        /// <summary>
        /// Ignored for invalid links or while another navigation runs. Restaurant links take the
        /// same path as delivery links.
        /// </summary>
        private void ProcessDeliveryDeepLink(DeepLink deeplink)
        {
            if (!deeplink.IsValid || _navigationRequested)
            {
                return;
            }

            OnDelivery(deeplink);
        }

        /// <summary>
        /// Map scripts go through Xamarin.Forms MessagingCenter under
        /// MessageKeys.EvaluateJavaScript. This is a different channel from the
        /// EvaluateJavaScriptMessage sent through _messenger.
        /// </summary>
        private void MoveMapToPosition(Position position)
        {
            var script = position.MoveMapJavaScript();
            ExecuteJavaScriptOnView(script);
        }

        /// <summary>
        /// Centres the map on the city's centre coordinates. A null city is ignored.
        /// </summary>
        private void ShowCityBounds(City city)
        {
            if (city == null)
            {
                return;
            }

            var script = Scripts.ShowAllCityJavaScript(city.GetCenterLatAsString(), city.GetCenterLngAsString());
            ExecuteJavaScriptOnView(script);
        }

        private void ExecuteJavaScriptOnView(string script)
        {
            MessagingCenter.Send(this, MessageKeys.EvaluateJavaScript, script);
        }

        /// <summary>
        /// Handles a favorite choice. The handler is detached first. A null item just closes the
        /// page. A point with valid coordinates is applied and shown before the modal closes. A
        /// point without them is geocoded by name after closing.
        /// </summary>
        private async void SearchPointPositionReceived(object sender, FavoritesAddressPage.ItemSelectedEventArgs args)
        {
            _favoritesAddressPage.ItemSelected -= SearchPointPositionReceived;
            _favoritesAddressPage = null;

            var selectedPoint = args.SelectedItem;
            if (selectedPoint == null)
            {
                await _navigator.PopModalAsync();
                return;
            }

            OnSelectedUserPointChanged(selectedPoint);

            if (selectedPoint.PointPosition()?.IsValid() == true)
                MoveMapToPosition(selectedPoint.PointPosition());

            await _navigator.PopModalAsync();

            if (selectedPoint.PointPosition()?.IsValid() != true)
            {
                ShowAddressProgressIndicator = true;
                var position = await _taxiClient.GetPositionFromLocationName(selectedPoint.Name);
                ShowAddressProgressIndicator = false;
                // The geocoded position is written back as invariant-culture strings, so
                // PointPosition can parse it, and then applied a second time.
                selectedPoint.Latitude = position.Latitude.ToString(CultureInfo.InvariantCulture);
                selectedPoint.Longitude = position.Longitude.ToString(CultureInfo.InvariantCulture);
                OnSelectedUserPointChanged(selectedPoint);

                // If the point is still invalid after geocoding, the city bounds are shown instead
                // of moving the map.
                if (selectedPoint.PointPosition()?.IsValid() == false)
                    ShowCityBounds(CurrentCity);
                else
                    MoveMapToPosition(selectedPoint.PointPosition());
            }

            // A chosen favorite counts as a placed pickup, not a manual map move.
            _settings.ClientMovedMap = false;
        }

        /// <summary>
        /// Sets the pickup name and saved coordinates and remembers the point for OnMapMoved. The
        /// map is reloaded only when a finish exists, so the route picks up the new start.
        /// </summary>
        private void OnSelectedUserPointChanged(IPointOfInterest point)
        {
            UserLocationName = point.Name;
            _settings.UpdateCoordinates(point.PointPosition());
            _lastSelectedUserPoint = point;
            if (!string.IsNullOrEmpty(FinishLocationName))
                Uri = MapUri;
        }

        /// <summary>
        /// Dials the current session city's service number. Nothing happens without a city.
        /// </summary>
        private void CallService()
        {
            var city = _session.CurrentCity;
            if (city != null)
            {
                PCLPhoneDialer.DialNumber(city.Phonecode);
            }
        }

        private void OnShowMenu()
        {
            ShowSettings = true;
        }

        /// <summary>
        /// Registered users go straight to delivery, carrying an optional deep link. Others are
        /// sent to registration with _needShowDelivery set, and OnAppearing opens delivery on
        /// return.
        /// </summary>
        private async void OnDelivery(object deepLink = null)
        {
            if (_navigationRequested)
            {
                return;
            }

            _navigationRequested = true;
            if (_dataManager.IsCookieExists())
                await _navigator.NavigateToDelivery(deepLink);
            else
            {
                _needShowDelivery = true;
                await _navigator.NavigateToRegister(true);
            }
        }
        
        /// <summary>
        /// Same flow as OnDelivery for the cargo taxi page, which receives the city's CargoTaxi
        /// value and the current position.
        /// </summary>
        private async void OnCargoTaxiClicked()
        {
            if (_navigationRequested)
            {
                return;
            }

            _navigationRequested = true;
            if (_dataManager.IsCookieExists())
                _navigator.PushPageAsync(new CargoTaxiPage(CurrentCity?.CargoTaxi, CurrentPosition));
            else
            {
                _needShowCargoTaxi = true;
                await _navigator.NavigateToRegister(true);
            }
        }

        /// <summary>
        /// Opens the destination picker modally, using the city's WhereToUrl. The result arrives in
        /// OnFinishPointSelected.
        /// </summary>
        private async void OnWhereToClicked(object obj)
        {
            if (_navigationRequested)
            {
                return;
            }

            _navigationRequested = true;
            _whereToPage = new WhereToPage(CurrentCity?.WhereToUrl);
            _whereToPage.FinishPointSelected += OnFinishPointSelected;
            await _navigator.PushModalAsync(_whereToPage);
            _navigationRequested = false;
        }

        private async void OnFinishPointSelected(object sender, WhereToPage.FinishAddressSelectedEventArgs args)
        {
            _whereToPage.FinishPointSelected -= OnFinishPointSelected;
            _whereToPage = null;

            var finishPoint = args.FinishPoint;
            if (finishPoint == null)
            {
                await _navigator.PopModalAsync();
                return;
            }

            // Coordinates are saved before the name, so the MapUri built below already includes
            // the finish.
            _settings.UpdateFinishCoordinates(finishPoint.PointPosition());
            FinishLocationName = finishPoint.Name;
            Uri = MapUri;
            await _navigator.PopModalAsync();
        }

        /// <summary>
        /// Example: "3" gives true, "0" gives false, and a non-numeric text such as a label gives
        /// true. A null count, or a delivery page already visited, gives false.
        /// </summary>
        private bool IsDeliveryBadgeCountValid()
        {
            if (DeliveryBadgeCount == null || App.DeliveryPageVisited)
            {
                return false;
            }

            var badgeCountIsNumeric = int.TryParse(DeliveryBadgeCount, out var result);
            return !badgeCountIsNumeric || result > 0;
        }

        /// <summary>
        /// Shows the what's-new alert once, only for users with a cookie on a single app version.
        /// The flag is stored before the alert is awaited.
        /// </summary>
        private async void ShowWhatsNewIfNeeded()
        {
            if (ApplicationVersion.Current == "11.0.2" &&
                !string.IsNullOrEmpty(_dataManager.Cookie) &&
                !_dataManager.WhatsNewWasShown)
            {
                _dataManager.WhatsNewWasShown = true;
                await _navigator.DisplayAlertAsync("", AppResources.WhatsNew, AppResources.DialogOk);
            }
        }

        /// <summary>
        /// Prompts for a rating once the user has at least two top-rated rides and has not rated
        /// the app yet.
        /// </summary>
        private void ShowAppRaterIfNeeded()
        {
            if (!_dataManager.AppWasAlreadyRated && _dataManager.TopRatedRidesAmount > 1)
            {
                DependencyService.Get<IAppRater>().PromptForRating();
            }
        }

        /// <summary>
        /// Resets the pickup to the searching label when the last fix is stale. The GPS-failed
        /// check returns first, even when forced. The reset also clears UserEditedAddress, so the
        /// next poll runs FindMyLocation.
        /// </summary>
        public void UpdateCurrentLocationIfRequired(bool forced = false)
        {
            if (IsGpsFailed)
            {
                return;
            }

            // Example: a fix recorded 299 seconds ago gives 4 minutes, so nothing happens. At 300
            // seconds it gives 5 and the address is reset.
            var lastLocationAgeInMinutes = (DateTimeOffset.Now.ToUnixTimeSeconds() - _dataManager.LastKnownLocationTimestampInSeconds) / 60;
            if (lastLocationAgeInMinutes >= MinutesToAutoUpdateLocation || forced)
            {
                UserLocationName = AppResources.WebStartPageSearchLabel;
                UserEditedAddress = false;
            }
        }

        /// <summary>
        /// Broadcasts whether the order button should be enabled.
        /// </summary>
        private void CanMakeOrder(bool value)
        {
            _messenger.Send(new CanMakeOrderMessage(value));
        }

        /// <summary>
        /// Called on resume. It fetches a fresh user model outside the poll. When Telegram is
        /// linked, it switches notifications and broadcasts the confirmation; otherwise it warns
        /// the user. The pending flag is cleared only when the fetch succeeds.
        /// </summary>
        private async void CheckForPendingTelegramConfirmation()
        {
            if (!_dataManager.HasPendingTelegramConfirmation)
            {
                return;
            }

            try
            {
                var userModel = await TaxiClient.Instance.GetUserModelAsync();
                if (userModel.HasTelegram)
                {
                    _settings.NotificationType = NotificationType.TelegramBot;
                    _messenger.Send(new NotificationViaTelegramConfirmed());
                }
                else
                {
                    await _navigator.DisplayAlertAsync("", AppResources.TelegramNotificationOptionNotConfirmed, AppResources.DialogOk);
                }

                _dataManager.HasPendingTelegramConfirmation = false;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Clearing the finish name also clears the finish coordinates through
        /// OnFinishLocationNameChanged. The corporate-trip flag resets for the next request.
        /// </summary>
        private void OnRideRequestSuccess()
        {
            FinishLocationName = string.Empty;
            _dataManager.IsCorporateTripAlreadyInitialized = false;
        }

        /// <summary>
        /// Waits for the payment page to close, then tells the web view the pay window closed
        /// before allowing navigation again.
        /// </summary>
        public async void OpenPayWindow(string url)
        {
            if (_navigationRequested)
            {
                return;
            }

            _navigationRequested = true;
            await _navigator.ShowPaymentPageAsync(url);
            _messenger.Send(new EvaluateJavaScriptMessage(Scripts.PayWindowClosed()));
            _navigationRequested = false;
        }

        private void OnAddAnotherRideClicked()
        {
            ShowAdditionalRidePopup = true;
        }

        /// <summary>
        /// Sends latitude, longitude, accuracy and heading to the web view as culture-neutral
        /// strings. Invalid positions are skipped, and exceptions are swallowed because this runs
        /// on a background task.
        /// </summary>
        private void TrySendPosition(Position position)
        {
            if (position == null || !position.IsValid()) return;

            try
            {
                var strLat = CultureHelper.DoubleToString(position.Latitude);
                var strLon = CultureHelper.DoubleToString(position.Longitude);
                var strAccuracy = CultureHelper.DoubleToString(position.Accuracy);
                var strHeading = CultureHelper.DoubleToString(position.Heading);
                var script = Scripts.SendUserCoordinates(strLat, strLon, strAccuracy, strHeading);
                _messenger.Send(new EvaluateJavaScriptMessage(script));
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Cancels an order in two steps: the server first returns a message and amount, and then
        /// the cancellation is confirmed with that amount. An empty id does nothing.
        /// </summary>
        private async void OnCancelOrderClicked(string orderId, bool manualCancel = false)
        {
            if (string.IsNullOrEmpty(orderId))
            {
                return;
            }

            try
            {
                // With a preorder present, the preliminary cancel runs without its own
                // confirmation, and this flow stops.
                if (!string.IsNullOrEmpty(User?.PreorderId))
                {
                    OnCancelPreliminaryOrderClicked(true);
                    return;
                }

                var response = await _taxiClient.AskForOrderCancellation(orderId);
                if (!response.IsAlreadyCancelled)
                {
                    bool shouldConfirm = false;
                    // A manual cancel needs the user to type the yes word (compared
                    // case-insensitively). Otherwise a yes/no alert decides.
                    if (manualCancel)
                    {
                        shouldConfirm = (await _navigator.DisplayPromptAsync(response.Message, ""))
                                        ?.Equals(AppResources.AlertYes, StringComparison.InvariantCultureIgnoreCase)
                                        ?? false;
                    }
                    else
                    {
                        shouldConfirm = await _navigator.DisplayAlertWithConfirmation(
                                            response.Message,
                                            AppResources.AlertYes,
                                            AppResources.AlertNo);
                    }

                    if (shouldConfirm)
                    {
                        // After confirmation, the location reset is forced and the status becomes
                        // NoOrder, which reloads the map and resumes the general poll.
                        response = await _taxiClient.ConfirmOrderCancellation(orderId, response.Money);

                        UpdateCurrentLocationIfRequired(true);
                        UpdateUserStatus(UserStatus.NoOrder);
                    }
                }
            }
            catch (Exception exception)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }
    }
}
