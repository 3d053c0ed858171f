/*
 * Backs the taxi bottom menu. It builds the ride-option rows and the car-type list from the
 * session's current city and the saved settings, writes each toggle back to the settings, and
 * places orders. The first ride-option row is always the scheduled-time row, which later code
 * reaches as MenuItems[0]; trunk, air conditioning and pet follow, then optional near-city, promo
 * code and optional corporate rows. Init must be called after construction to subscribe to eight
 * messenger message types, and Dispose removes those same eight subscriptions. Every handler is
 * marshalled to the main thread before it touches collections or commands.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Taxi.Presentation.Settings.Menu;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Helpers;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Networking;
using Taxi.Resx;
using Xamarin.Forms;

namespace Taxi.Presentation.Main.RideOptionsBottomMenu
{
    /// <summary>
    /// Ordering is gated by _canMakeOrder. It is cleared while a request is in flight and set again
    /// by a failure, by a completed scheduled order or by a CanMakeOrderMessage.
    /// </summary>
    public class MainBottomMenuViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// The accent colour is read from the application resources on first use and then reused.
        /// Its first use is the scheduled-time title built during construction.
        /// </summary>
        private readonly Lazy<Color> AccentColor = new Lazy<Color>(() => (Xamarin.Forms.Color) Xamarin.Forms.Application.Current.Resources["AccentColor"]);
        
        private readonly TaxiClient          _taxiClient;
        private readonly UserDataManager     _dataManager;
        private readonly SettingsManager     _settings;
        private readonly TaxiSession         _session;
        private readonly IAnalytics          _analyticsHelper;
        private readonly IMessenger          _messenger;
        private readonly TaxiNavigationStack _navigator;

        /// <summary>
        /// This is the predicate behind CallTaxiCommand. Change it only through CanMakeOrder, so
        /// the command re-queries it.
        /// </summary>
        bool _canMakeOrder = true;

        public MainBottomMenuViewModel(TaxiSession     session       = null,
                                       SettingsManager settings      = null,
                                       TaxiClient      taxiClient    = null,
                                       UserDataManager dataManager   = null,
                                       IAnalytics      analytics     = null,
                                       IMessenger      messenger     = null,
                                       TaxiNavigationStack navigator = null)
        {
            // The commands are created before anything else because InitRideOptions and
            // CanMakeOrder below already use them.
            MenuItemClickedCommand = new Command<MenuListItem>(OnMenuItemClicked);
            CarTypeItemClickedCommand = new Command<CarTypeMenuItem>(OnCarTypeItemClicked);
            CallTaxiCommand = new Command(param => OnCallTaxiButtonClicked(), arg => _canMakeOrder);
            RequestTaxiOnTimeCommand = new Command(() => OnRequestOnTimeClicked(true));

            // Each dependency left null falls back to the shared singleton, or to a new
            // FormsMessenger.
            _session         = session ?? TaxiSession.Instance;
            _settings        = settings ?? SettingsManager.Instance;
            _taxiClient      = taxiClient ?? TaxiClient.Instance;
            _dataManager     = dataManager ?? UserDataManager.Instance;
            _analyticsHelper = analytics ?? DependencyService.Get<IAnalytics>();
            _messenger = messenger ?? new FormsMessenger();
            _navigator = navigator ?? TaxiNavigationStack.Instance;

            // A user counts as corporate when a user model exists and its status is anything but
            // No.
            IsCorpClientAvailable = _session.UserModel != null && _session.UserModel.CorpClientStatus != CorpClientStatus.No;
            IsNearCityAvailable = _session.CurrentCity?.EnableNearCity ?? false;
            InitCarTypes();
            InitRideOptions();
            // Ordering starts enabled.
            CanMakeOrder(true);
            // A previously chosen ride time is restored only when the settings say a time was
            // selected.
            if (_settings.TimeSelected)
            {
                CarTime = _settings.CarTime;
            }
        }

        public void InitCarTypes()
        {
            CarTypeItems = BuildCarTypesList();
        }
        
        public void InitRideOptions()
        {
            MenuItems = BuildRideOptionsCollection();
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<MenuListItem> MenuItems { get; set; }
        public ObservableCollection<CarTypeMenuItem> CarTypeItems { get; set; }
        public TimeSpan CarTime { get; set; }
        public bool IsCorpClientAvailable { get; set; }
        public bool IsNearCityAvailable { get; set; }
        public string CarArrivalTime { get; set; }

        public Command RequestTaxiOnTimeCommand { get; }
        public Command CallTaxiCommand { get; }
        public Command<MenuListItem> MenuItemClickedCommand { get; }
        public Command<CarTypeMenuItem> CarTypeItemClickedCommand { get; }

        /// <summary>
        /// Adds the corporate row only if no row with that title exists yet, so repeated calls
        /// create no duplicates. It removes the row when corporate trips become unavailable. The
        /// list-changed message is sent in every case, even when nothing changed.
        /// </summary>
        public void OnIsCorpClientAvailableChanged()
        {
            if (MenuItems != null && IsCorpClientAvailable && MenuItems.FirstOrDefault(x => x.Title == AppResources.SettingsCorporateTrip) == null)
            {
                MenuItems.Add(new MenuListItem()
                {
                    Title = AppResources.SettingsCorporateTrip,
                    IsSelectable = true,
                    Selected = _settings.CorporateTrip
                });
            }
            else if (MenuItems != null && !IsCorpClientAvailable)
            {
                var item = MenuItems.FirstOrDefault(x => x.Title == AppResources.SettingsCorporateTrip);
                if (item != null)
                {
                    MenuItems.Remove(item);
                }
            }
            _messenger.Send(new RideOptionsListChangedMessage());
        }

        /// <summary>
        /// Follows the same add-if-missing and remove-if-unavailable pattern as the corporate row,
        /// matched by the current city's near-city title. An added row goes to the end of the list,
        /// after the promo row.
        /// </summary>
        public void OnIsNearCityAvailableChanged()
        {
            if (MenuItems != null && IsNearCityAvailable && MenuItems.FirstOrDefault(x => x.Title == _session.CurrentCity.NearCityOption) == null)
            {
                MenuItems.Add(new MenuListItem()
                {
                    Title = _session.CurrentCity.NearCityOption,
                    IsSelectable = true,
                    Selected = _settings.NearCity
                });
            } else if (MenuItems != null && !IsNearCityAvailable)
            {
                var item = MenuItems.FirstOrDefault(x => x.Title == _session.CurrentCity.NearCityOption);
                if (item != null)
                {
                    MenuItems.Remove(item);
                }
            }
            _messenger.Send(new RideOptionsListChangedMessage());
        }

        public void Init()
        {
            // Takes the current arrival time once; later values arrive through
            // CarArrivalTimeMessage.
            CarArrivalTime = _session.CarArrivalTime;
            _messenger.Subscribe(this, (object sender, CanMakeOrderMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() => CanMakeOrder(message.CanMakeOrder));
            });

            _messenger.Subscribe(this, (object sender, CityChangedMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    IsNearCityAvailable = message.City?.EnableNearCity ?? false;
                    // Rebuilt so the near-city row carries the new city's text, or is gone.
                    InitRideOptions();
                    InitCarTypes();
                });
            });

            _messenger.Subscribe(this, (object sender, UserChangedMessage message) =>
            {
                // Corporate availability comes from the user in the message, but only while the
                // session holds a user model.
                Device.BeginInvokeOnMainThread(() => { IsCorpClientAvailable = _session.UserModel != null && message.User.CorpClientStatus != CorpClientStatus.No; });
            });

            _messenger.Subscribe(this, (object sender, LoggedOutMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() => { IsCorpClientAvailable = false; });
            });
            _messenger.Subscribe(this, (object sender, CallTaxiMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() => { OnCallTaxiMessage(message); });
            });
            
            _messenger.Subscribe(this, (object sender, ApplyPromocodeMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() => { OnPromocodeConfirmed(message.Promocode); });
            });
            
            _messenger.Subscribe(this, (object sender, ResetRideOptionsMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Only the check marks are cleared. The saved settings values are left as they
                    // are.
                    foreach (var menuItem in MenuItems)
                    {
                        menuItem.Selected = false;
                    }
                    InitCarTypes();
                });
            });

            _messenger.Subscribe(this, (object sender, CarArrivalTimeMessage message) =>
            {
                Device.BeginInvokeOnMainThread(() => CarArrivalTime = message.CarArrivalTime);
            });
        }

        /// <summary>
        /// Unsubscribes the same eight message types Init subscribed to. After this the instance no
        /// longer reacts to any of them.
        /// </summary>
        public void Dispose()
        {
            _messenger.Unsubscribe<CanMakeOrderMessage>(this);
            _messenger.Unsubscribe<CityChangedMessage>(this);
            _messenger.Unsubscribe<UserChangedMessage>(this);
            _messenger.Unsubscribe<CallTaxiMessage>(this);
            _messenger.Unsubscribe<ApplyPromocodeMessage>(this);
            _messenger.Unsubscribe<ResetRideOptionsMessage>(this);
            _messenger.Unsubscribe<LoggedOutMessage>(this);
            _messenger.Unsubscribe<CarArrivalTimeMessage>(this);
        }

        /// <summary>
        /// Addresses carried by the message override the session's; null ones fall back to the
        /// session inside the handler.
        /// </summary>
        void OnCallTaxiMessage(CallTaxiMessage message)
        {
            OnCallTaxiButtonClicked(message.StartAddress, message.FinishAddress, message.IntermediateAddresses);
        }
        
        /// <summary>
        /// Serves both the button, which has no arguments, and CallTaxiMessage. The bottom menu is
        /// hidden first, even when the address check then fails.
        /// </summary>
        private async void OnCallTaxiButtonClicked(string startAddress = null, string finishAddress = null, IList<string> intermediateAddresses = null)
        {
            MessagingCenter.Send(this, MessageKeys.HideMainBottomMenu);
            // When no address can be determined, the method alerts and returns without disabling
            // ordering.
            if (_session.NoAddressCriteria())
            {
                await _navigator.DisplayAlertAsync("", AppResources.cant_determine_addr, AppResources.DialogOk);
                return;
            }

            // Ordering is disabled before any await so a second tap cannot start a parallel
            // request. The failure path re-enables it, as does the scheduled-ride branch of
            // ProceedAfterMakeOrder. After an immediate ride, or after going to registration, it
            // stays disabled until a CanMakeOrderMessage arrives.
            CanMakeOrder(false);
            startAddress = startAddress ?? _session.LocationName;
            finishAddress = finishAddress ?? _session.FinishLocationName;
            var favoriteAddressId = _session.FavoriteAddress?.Id;
            
            // Without a stored cookie the user is sent to registration with the resolved addresses
            // instead of placing an order.
            if (!_dataManager.IsCookieExists())
            {
                await _navigator.NavigateToRegister(false, startAddress, finishAddress);
            }
            else
            {
                try
                {
                    var orderId = await _taxiClient.MakeOrderAsync(startAddress, finishAddress, favoriteAddressId, false, intermediateAddresses);
                    ProceedAfterMakeOrder(orderId);
                }
                catch (Exception)
                {
                    // Any exception from the request re-enables ordering before the error alert is
                    // shown.
                    CanMakeOrder(true);

                    await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
                }
            }
        }

        void ProceedAfterMakeOrder(string orderId)
        {
            // Success is announced first; the branches below then split on whether a pickup time
            // was set.
            _messenger.Send(new SuccessfulRideRequestMessage(orderId, false));

            // A positive CarTime means a scheduled ride. Ordering is re-enabled, the saved time is
            // cleared, and the scheduled-time row is reset to an unchecked title without a time.
            if (CarTime.TotalSeconds > 0)
            {
                CanMakeOrder(true);
                _settings.TimeSelected = false;

                // CarTime is zeroed before the title is rebuilt, so FormattedCarOnTimeMenuTitle
                // yields the bare label with no separator.
                CarTime = TimeSpan.FromSeconds(0);
                var menuItem = MenuItems[0];
                menuItem.Selected = false;
                menuItem.FormattedTitle = FormattedCarOnTimeMenuTitle();

                _session.CleanOrderSessionData();

                _analyticsHelper.LogViewItemEvent(AnalyticsTaxiEvent.RIDE_ON_TIME_REQUESTED.ToString(), orderId);
            }
            else
            {
                // An immediate ride replaces the cached user's order list with one order in Search
                // status. The other fields are taken from a copy of the current user model.
                var orderInfo = new OrderInfo { CurrentOrderId = orderId, CurrentStatus = UserStatus.Search };
                var userModel = new UserModel(_session.UserModel) { Orders = new List<OrderInfo> { orderInfo } };
                _session.UserModel = userModel;

                _messenger.Send(new UserModelChangedInCache());

                _analyticsHelper.LogViewItemEvent(AnalyticsTaxiEvent.RIDE_REQUESTED.ToString(), orderId);
            }
        }

        /// <summary>
        /// Any positive duration counts as a selected time. The flag, the time and the first row's
        /// title and check mark are kept in step, and other listeners are told through
        /// RideOnTimeSelected.
        /// </summary>
        public void OnCarTimeChanged()
        {
            var timerOn = CarTime.TotalMilliseconds > 0;
            _settings.TimeSelected = timerOn;
            _settings.CarTime = CarTime;
            _messenger.Send(new RideOnTimeSelected(timerOn));
            var menuItem = MenuItems[0];
            if (menuItem != null)
            {
                menuItem.FormattedTitle = FormattedCarOnTimeMenuTitle();
                menuItem.Selected = timerOn;
            }
        }

        /// <summary>
        /// Computes the toggled state and saves it to the setting matching the row's title. The
        /// promo and scheduled-time rows return early, so their check marks change only after their
        /// own flows complete.
        /// </summary>
        internal void OnMenuItemClicked(MenuListItem menuItem)
        {
            var selected = !menuItem.Selected;
            var title = menuItem.Title;
            if (title == AppResources.TripSettingsEmptyTrunk)
            {
                _settings.FreeTrunk = selected;
            }
            else if (title == AppResources.TripSettingsConditioner)
            {
                _settings.AC = selected;
            }
            else if (title == AppResources.TripSettingsPet)
            {
                _settings.Animal = selected;
            }
            else if (title != null && title == _session.CurrentCity?.NearCityOption)
            {
                _settings.NearCity = selected;
            }
            else if (title == AppResources.TripSettingsPromo)
            {
                OnPromocodeClicked(selected);
                return;
            }
            else if (menuItem.FormattedTitle?.ToString() == FormattedCarOnTimeMenuTitle().ToString())
            {
                OnRequestOnTimeClicked(true);
                return;
            }
            else if (title == AppResources.SettingsCorporateTrip)
            {
                _settings.CorporateTrip = selected;
            }
            
            menuItem.Selected = selected;
        }
        
        /// <summary>
        /// Moves the single selection to the tapped item. If the city has no car type with that id,
        /// the first car type is saved instead.
        /// </summary>
        internal void OnCarTypeItemClicked(CarTypeMenuItem item)
        {
            var currentSelected = CarTypeItems.FirstOrDefault(i => i.IsSelected);
            if (currentSelected != null)
            {
                currentSelected.IsSelected = false;
            }
            item.IsSelected = true;
            var carTypes = _session.CurrentCity.CarTypes;
            var selectedCarType = carTypes.FirstOrDefault(carType => carType.Id == item.Id);
            _settings.SelectedCarType = selectedCarType ?? carTypes.FirstOrDefault();
        }
        
        /// <summary>
        /// A prompt that is cancelled or left empty changes nothing, so the row stays unchecked.
        /// </summary>
        async void OnPromocodeClicked(bool selected)
        {
            if (selected)
            {
                var promocode = await _navigator.DisplayPromptAsync(AppResources.TripSettingsPromo, "");
                if (!string.IsNullOrEmpty(promocode))
                {
                    OnPromocodeConfirmed(promocode);
                }
            }
            else
            {
                // Deselecting clears the saved code and the row's subtitle and check mark.
                _settings.PromoCode = null;
                var menuItem = MenuItems.FirstOrDefault(i => i.Title == AppResources.TripSettingsPromo);
                if (menuItem != null)
                {
                    menuItem.Subtitle = null;
                    menuItem.Selected = false;
                }
            }
        }

        /// <summary>
        /// With selected false, which is the row's check-mark command, the time is cleared. With
        /// true, a start time is chosen and the time picker is requested.
        /// </summary>
        void OnRequestOnTimeClicked(bool selected)
        {
            if (selected)
            {
                TimeSpan newCarTime;
                // A time saved earlier is reused; otherwise the next full hour is proposed.
                if (_settings.TimeSelected)
                {
                    newCarTime = _settings.CarTime;
                }
                else
                {
                    var currentTime = DateTimeOffset.Now.TimeOfDay;
                    // Adding 60 minus the minutes moves to the next hour while keeping the
                    // seconds; 14:20:30 becomes 15:00:30.
                    newCarTime = currentTime.Add(TimeSpan.FromMinutes(60 - currentTime.Minutes));
                    // Within 15 minutes of the hour one more hour is added, so 14:50 becomes 16:00
                    // rather than 15:00.
                    if (currentTime.Minutes >= 45)
                    {
                        newCarTime = newCarTime.Add(TimeSpan.FromHours(1));
                    }

                    // A result past midnight wraps to the same clock time: 23:50 first becomes
                    // 1.01:00 and then 01:00.
                    if (newCarTime.Days > 0)
                    {
                        newCarTime = newCarTime.Subtract(TimeSpan.FromDays(1));
                    }
                }

                // Only iOS sets CarTime here; on other platforms CarTime is left unchanged by this
                // method.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    CarTime = newCarTime;
                }

                _messenger.Send(new ShowTimePickerMessage());
            }
            else
            {
                CarTime = TimeSpan.FromSeconds(0);
            }
        }

        /// <summary>
        /// Whitespace-only codes are ignored silently. A null response means the request failed,
        /// and an error alert is shown instead of a server message.
        /// </summary>
        async void OnPromocodeConfirmed(string promocode)
        {
            if (!string.IsNullOrWhiteSpace(promocode))
            {
                var response = await TrySendPromocode(promocode);
                if (response == null)
                {
                    await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
                    return;
                }

                // Status 1 is treated as accepted: the code is saved and shown as the promo row's
                // subtitle. The server's message is shown whether or not the code was accepted.
                if (response.Status == 1)
                {
                    _settings.PromoCode = promocode;
                    var menuItem = MenuItems.FirstOrDefault(i => i.Title == AppResources.TripSettingsPromo);
                    if (menuItem != null)
                    {
                        menuItem.Subtitle = promocode;
                        menuItem.Selected = true;
                    }
                    
                }
                await _navigator.DisplayAlertAsync("", response.Message, AppResources.DialogOk);
            }
        }
        
        /// <summary>
        /// Turns any exception into null, which the caller reports as a request error.
        /// </summary>
        async Task<PromocodeResponse> TrySendPromocode(string promocode)
        {
            try
            {
                return await TaxiClient.Instance.ApplyPromocode(promocode);
            }
            catch (Exception) {}

            return null;
        }

        ObservableCollection<MenuListItem> BuildRideOptionsCollection()
        {
            var menuItems = new ObservableCollection<MenuListItem>
            {
                new MenuListItem
                {
                    // The scheduled-time row must stay first, because OnCarTimeChanged and
                    // ProceedAfterMakeOrder reach it as MenuItems[0].
                    FormattedTitle = FormattedCarOnTimeMenuTitle(),
                    IsSelectable = true,
                    Selected = _settings.TimeSelected,
                    CheckMarkClickedCommand = new Command(()=> OnRequestOnTimeClicked(false))
                },
                new MenuListItem
                {
                    Title = AppResources.TripSettingsEmptyTrunk,
                    IsSelectable = true,
                    Selected = _settings.FreeTrunk,
                },
                new MenuListItem
                {
                    Title = AppResources.TripSettingsConditioner,
                    IsSelectable = true,
                    Selected = _settings.AC
                },
                new MenuListItem
                {
                    Title = AppResources.TripSettingsPet,
                    IsSelectable = true,
                    Selected = _settings.Animal
                },
            };
            
            if (IsNearCityAvailable)
            {
                menuItems.Add(new MenuListItem()
                {
                    Title = _session.CurrentCity.NearCityOption,
                    IsSelectable = true,
                    Selected = _settings.NearCity
                });
            }
            
            // The promo row is checked exactly when a non-empty code is saved, and that code is
            // shown as its subtitle.
            menuItems.Add(new MenuListItem
            {
                Title = AppResources.TripSettingsPromo,
                Subtitle = _settings.PromoCode,
                IsSelectable = true,
                Selected = !string.IsNullOrEmpty(_settings.PromoCode),
            });
            if (IsCorpClientAvailable)
            {
                menuItems.Add(new MenuListItem()
                {
                    Title = AppResources.SettingsCorporateTrip,
                    IsSelectable = true,
                    Selected = _settings.CorporateTrip
                });
            }

            return menuItems;
        }
        
        /// <summary>
        /// Builds one item per car type of the current city and checks the one whose id equals the
        /// saved selection. It expects a saved car type to exist.
        /// </summary>
        ObservableCollection<CarTypeMenuItem> BuildCarTypesList()
        {
            return new ObservableCollection<CarTypeMenuItem>(_session.CurrentCity.CarTypes.Select(item =>
                new CarTypeMenuItem
                {
                    Id = item.Id,
                    Title = item.Title,
                    Subtitle = item.Subtitle,
                    Image = item.Icon,
                    IsSelected = item.Id == _settings.SelectedCarType.Id
                }
            ));
        }

        string FormattedTime(TimeSpan timeSpan)
        {
            // The milliseconds are cast to int before the comparison, so durations under one
            // millisecond also count as no time.
            if ((int) timeSpan.TotalMilliseconds == 0)
            {
                return "";
            }

            // Only hours and minutes are shown: 90 minutes gives "01:30", and leftover seconds are
            // dropped.
            return timeSpan.ToString("hh\\:mm");
        }

        /// <summary>
        /// Gives the plain label when no time is set. Otherwise it appends ": " and the time as a
        /// second span in the accent colour, for example the label followed by ": 15:00".
        /// </summary>
        FormattedString FormattedCarOnTimeMenuTitle()
        {
            var formattedTime = FormattedTime(CarTime);
            var separator = !string.IsNullOrEmpty(formattedTime) ? ": " : "";
            return new FormattedString
            {
                Spans =
                {
                    new Span {Text = AppResources.SettingsOrder + separator},
                    new Span {Text = formattedTime ?? "", TextColor = AccentColor.Value}
                }
            };
        }

        /// <summary>
        /// ChangeCanExecute makes bound controls re-read _canMakeOrder, so the call button enables
        /// or disables at once.
        /// </summary>
        internal void CanMakeOrder(bool value)
        {
            _canMakeOrder = value;
            CallTaxiCommand.ChangeCanExecute();
        }
    }
}
