/*
 * Prices a taxi route and starts an order from a list of address rows, which begins with a From
 * row and a To row. A dictionary keyed by row index holds the points chosen so far. Tapping a row
 * opens a modal favorites page. The chosen point is looked up by name if it lacks coordinates,
 * then stored, and a price request is sent through TaxiClient. Adding and removing rows is done by
 * messaging the view. Removal takes two steps: the view model sends a request, and the view calls
 * OnRoutePointViewRemoved back. After each change, UpdateUiState recomputes the command flags, and
 * calling a taxi sends the from, to and intermediate names over the messenger.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Core;
using PropertyChanged;
using Taxi.DataAccess;
using Taxi.Helpers;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Networking;
using Taxi.Presentation.Main.SettingsSideMenu;
using Taxi.Resx;
using Taxi.Views;
using Xamarin.Forms;
using Position = Plugin.Geolocator.Abstractions.Position;

namespace Taxi.Presentation.Price
{
    public sealed class CalculateRouteViewModel: INotifyPropertyChanged
    {
        private readonly TaxiSession _session;
        private readonly SettingsManager _settings;
        private readonly UserDataManager _dataManager;
        private readonly TaxiNavigationStack _navigator;
        private readonly IMessenger _messenger;
        private readonly City _currentCity;

        /// <summary>
        /// This is false while a removal waits for the view to call back, so a second remove can't
        /// start in between.
        /// </summary>
        bool _canRemoveRoutePoint = true;
        bool _canCallATaxi;
        bool _canCalculatePrice;

        FavoritesAddressPage _favoritesAddressPage;
        /// <summary>
        /// Holds the row being edited on the favorites page, and -1 means none. It stays set
        /// through the modal pop so that OnAppearing skips one refresh.
        /// </summary>
        int _pendingAddressIndex = -1;

        /// <summary>
        /// Keys are row indexes. A row with no chosen point has no entry, so a count equal to
        /// Addresses.Count means every row is filled.
        /// </summary>
        readonly IDictionary<int, IPointOfInterest> _routePoints;

        public ObservableCollection<AddressViewModel> Addresses { get; }
        public string Price { get; set; }
        public string Сoefficient { get; set; }
        public string Message { get; set; }
        public bool IsCalculatingPrice { get; set; }
        public bool IsAddRoutePointButtonVisible { get; set; }
        public bool ShowLoading { get; set; }
        public ICommand CallTaxiCommand { get; }

        public ICommand ShowTariffsCommand { get; }
        public ICommand CalculatePriceCommand { get; }
        public ICommand AddRoutePointCommand { get; }
        public ICommand RemoveRoutePointCommand { get; }
        public ICommand SelectAddressCommand { get; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each null argument falls back to the shared singleton or to a new FormsMessenger.
        /// </summary>
        public CalculateRouteViewModel(
            TaxiSession session = null,
            SettingsManager settings = null,
            UserDataManager dataManager = null,
            TaxiNavigationStack navigator = null,
            IMessenger messenger = null)
        {
            _session = session ?? Core.Singletone<TaxiSession>.Instance;
            _settings = settings ?? SettingsManager.Instance;
            _dataManager = dataManager ?? Core.Singletone<UserDataManager>.Instance;
            _navigator = navigator ?? Core.Singletone<TaxiNavigationStack>.Instance;
            _messenger = messenger ?? new FormsMessenger();

            // A null city makes CalculatePriceNew return without sending anything.
            _currentCity = _session?.CurrentCity;

            CallTaxiCommand = new Command(CallTaxiAction, () => _canCallATaxi);
            ShowTariffsCommand = new Command(ShowTariffs);
            CalculatePriceCommand = new Command(OnCalculatePriceClicked, () => _canCalculatePrice);
            AddRoutePointCommand = new Command(AddAdditionalRoutePoint);
            // The index argument is ignored, and only the flag decides whether removal is enabled.
            RemoveRoutePointCommand = new Command<int>(RemoveRoutePoint, (index) => _canRemoveRoutePoint);
            SelectAddressCommand = new Command<int>(OnSelectAddressTapped);

            _routePoints = new Dictionary<int, IPointOfInterest>();

            Addresses = new ObservableCollection<AddressViewModel>
            {
                new AddressViewModel(0)
                {
                    Name = AppResources.FromLabel,
                },
                new AddressViewModel(1)
                {
                    Name = AppResources.ToLabel,
                }
            };

            // When the session has address criteria, the From row is filled in advance with the
            // session's location name and the position from settings.
            if ( !_session.NoAddressCriteria() )
            {
                var addressName = _session.LocationName;
                var latitude = _settings.CurrentPosition.Latitude;
                var longitude = _settings.CurrentPosition.Longitude;

                var defaultPoint = new SearchPoint
                {
                    Name = addressName,
                    Latitude = CultureHelper.DoubleToString(latitude),
                    Longitude = CultureHelper.DoubleToString(longitude)
                };

                // With only this one point stored, CanCalculatePrice is false, so no price is
                // requested yet.
                ProcessNewPoint(0, defaultPoint);
            }
        }

        public void OnAppearing ()
        {
            // When we navigate to AddressSelection page we don't want to recalculate anything
            // when the view comes back visible

            if (_pendingAddressIndex >= 0)
            {
                // Reset so that the next time the page appears the order flag is recomputed.
                _pendingAddressIndex = -1;
                return;
            }

            SetCanMakeOrder(CanMakeOrder());
        }

        /// <summary>
        /// Remembers which row was tapped, then subscribes for a selection before pushing the page,
        /// so no selection is missed. The page is told whether the row is past the first one.
        /// </summary>
        async void OnSelectAddressTapped(int index)
        {
            _pendingAddressIndex = index;

            _favoritesAddressPage = new FavoritesAddressPage(index > 0);
            _favoritesAddressPage.ItemSelected += AddressSuggestionReceived;

            await _navigator.PushModalAsync(_favoritesAddressPage, true);
        }

        async void AddressSuggestionReceived(object sender, FavoritesAddressPage.ItemSelectedEventArgs args)
        {
            // Unsubscribes and drops the page so that it delivers at most one selection.
            _favoritesAddressPage.ItemSelected -= AddressSuggestionReceived;
            _favoritesAddressPage = null;

            ProcessNewPoint(_pendingAddressIndex, args.SelectedItem);

            await _navigator.PopModalAsync(true);
        }

        /// <summary>
        /// A null point is ignored and leaves the row and the price as they were. Otherwise the
        /// price is cleared, the row is renamed, coordinates are found if needed, the point is
        /// stored, and a calculation is attempted.
        /// </summary>
        async void ProcessNewPoint (int index, IPointOfInterest point)
        {
            if (point == null)
            {
                return;
            }

            Price = null;
            // The row shows the new name before any lookup finishes.
            Addresses[index].Name = point.Name;

            // A coordinate of exactly 0 counts as missing, and the point is looked up by name. If no
            // position comes back, the point is stored with its old coordinates.
            if (point.PointPosition().Latitude == 0 || point.PointPosition().Longitude == 0)
            {
                ShowLoading = true;

                var position = await FindPositionByAddress(point.Name);

                if (position != null)
                {
                    point.Latitude = CultureHelper.DoubleToString(position.Latitude);
                    point.Longitude = CultureHelper.DoubleToString(position.Longitude);
                }

                ShowLoading = false;
            }

            // This replaces any point stored earlier for the same row.
            _routePoints[index] = point;

            UpdateUiState();

            // For example, once rows 0 and 1 both have points, there are two points for two rows
            // and the price is requested.
            CalculatePriceCommand.Execute(null);
        }

        /// <summary>
        /// The new row's index is the current count, so with two rows it gets 2. It has no point
        /// yet, which hides the add button and disables pricing until it is filled.
        /// </summary>
        void AddAdditionalRoutePoint()
        {
            Price = null;

            var point = new AddressViewModel(Addresses.Count)
            {
                Name = AppResources.ToLabel
            };

            Addresses.Add(point);

            var viewEvent = new CalculateRouteViewEvent.AddAddressPointView
            {
                Data = point
            };

            MessagingCenter.Send<CalculateRouteViewModel, object>(this, MessageKeys.ViewEvent, viewEvent);

            UpdateUiState();
        }

        /// <summary>
        /// Only asks the view to remove the row. The rows and points change later in
        /// OnRoutePointViewRemoved.
        /// </summary>
        void RemoveRoutePoint(int index)
        {
            Price = null;

            SetCanRemoveRoutePoint(false);

            var viewEvent = new CalculateRouteViewEvent.RemoveAddressPointView
            {
                Index = index
            };

            MessagingCenter.Send<CalculateRouteViewModel, object>(this, MessageKeys.ViewEvent, viewEvent);
        }

        /// <summary>
        /// Removes the row at this position and the point stored under the same key. It then
        /// re-enables removal and tries to recalculate.
        /// </summary>
        public void OnRoutePointViewRemoved(int index)
        {
            Addresses.RemoveAt(index);
            // A row removed before any point was chosen for it has no entry.
            if (_routePoints.ContainsKey(index))
            {
                _routePoints.Remove(index);
            }
            UpdateUiState();

            SetCanRemoveRoutePoint(true);

            CalculatePriceCommand.Execute(null);
        }

        void OnCalculatePriceClicked()
        {
            // The command is also run directly by ProcessNewPoint and OnRoutePointViewRemoved, so
            // the rule is checked here. With two rows and one point, nothing is sent.
            if(CanCalculatePrice())
            {
                CalculatePriceNew();
            }
        }

        private async void CalculatePriceNew()
        {
            if (_currentCity == null)
            {
                return;
            }

            IsCalculatingPrice = true;

            try
            {
                // Points are ordered by key so From goes first, for example keys 2, 0, 1 are sent
                // as 0, 1, 2.
                var addresses = _routePoints
                    .OrderBy(pair => pair.Key)
                    .Select(pair => pair.Value).ToList();

                var response = await Core.Singletone<TaxiClient>.Instance.CalculatePriceNew(addresses);

                var result = response.Price;

                // A result longer than six characters is shown as an alert text rather than a
                // price, and Price, Сoefficient and Message are left unchanged.
                if (result.Length > 6)
                {
                    await _navigator.DisplayAlertAsync("", result, AppResources.DialogOk);
                }
                else
                {
                    // For example, a result of "120" is shown as "120 ₴".
                    Price = $"{result} ₴";
                    Сoefficient = response.Coefficient;
                    Message = response.Message;
                }
            }
            catch (Exception)
            {
                // Any failure of the request becomes an alert event for the view.
                var showAlert = new CalculateRouteViewEvent.ShowAlert
                {
                    Message =AppResources.CalculateError
                };

                MessagingCenter.Send<CalculateRouteViewModel, object>(this, MessageKeys.ViewEvent, showAlert);
            }

            // This is reached on both paths because exceptions are caught above.
            IsCalculatingPrice = false;
        }

        void UpdateUiState()
        {
            SetCanMakeOrder(CanMakeOrder());
            SetCanCalculatePrice(CanCalculatePrice ());

            IsAddRoutePointButtonVisible = CanAddMoreRoutePoints();

            // While only From and To exist, neither row is marked removable here.
            if (Addresses.Count <= 2)
            {
                return;
            }

            // Only the newest row is removable. For example, with four rows, row 3 is made
            // removable and row 2 is reset.
            Addresses.Last().Removable = true;
            Addresses[Addresses.Count - 2].Removable = false;
        }

        bool CanAddMoreRoutePoints()
        {
            // At most 10 points are allowed, and a new row can be added only when every row has a
            // point. For example, three rows with three points show the button, and three rows
            // with two points hide it.
            return _routePoints.Count < 10 && _routePoints.Count == Addresses.Count;
        }

        bool CanCalculatePrice()
        {
            return _routePoints.Count > 1 && _routePoints.Count == Addresses.Count;
        }

        /// <summary>
        /// ChangeCanExecute makes bound controls query the flag again.
        /// </summary>
        void SetCanCalculatePrice(bool value)
        {
            _canCalculatePrice = value;
            ((Command)CalculatePriceCommand).ChangeCanExecute();
        }

        bool CanMakeOrder()
        {
            // Unlike pricing, ordering allows rows that are still empty as long as two points
            // exist.
            return _routePoints.Count > 1;
        }

        void SetCanMakeOrder(bool value)
        {
            _canCallATaxi = value;
            ((Command)CallTaxiCommand).ChangeCanExecute();
        }

        void SetCanRemoveRoutePoint (bool value)
        {
            _canRemoveRoutePoint = value;
            ((Command)RemoveRoutePointCommand).ChangeCanExecute();
        }

        private void ShowTariffs()
        {
            _messenger.Send(new MenuNavigationMessage(MenuItemType.TARIFFS), null);
        }

        /// <summary>
        /// The flag is turned off first so the order button can't fire twice.
        /// </summary>
        void CallTaxiAction()
        {
            SetCanMakeOrder(false);

            // Get the from and to only, then send the rest of routes
            var fromAddress = Addresses[0].Name;
            // The destination is the last filled row, so an empty row added after it is left out.
            var lastKey = _routePoints.Keys.Max();
            var toAddress = _routePoints[lastKey].Name;
            // For example, keys 0, 1, 2 and 3 give the name of row 0 as the start, key 3 as the
            // destination and routes holding the names for keys 1 and 2.
            var routes = _routePoints
                .OrderBy(pair => pair.Key)
                .Where (x => (x.Key != 0) && (x.Key != lastKey))
                .Select(pair => pair.Value.Name).ToList();

            // The pickup position saved in settings comes from the point of row 0.
            _settings.UpdateCoordinates(_routePoints[0].PointPosition());

            // The settings menu is hidden before the order message goes out.
            _messenger.Send(new HideSettingsMessage(), null);
            _messenger.Send(new CallTaxiMessage(fromAddress, toAddress, routes), null);
        }

        /// <summary>
        /// ProcessNewPoint treats a null result as no position found.
        /// </summary>
        async Task<Position> FindPositionByAddress(string address)
        {
            return await Core.Singletone<TaxiClient>.Instance.GetPositionFromLocationName(address);
        }
    }
}
