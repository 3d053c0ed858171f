/*
 * Backs an address picker page that shows the user's saved points and switches to server search
 * results as the user types, reporting the chosen address through the messenger. The constructor
 * loads saved points into _favoriteCollection and shows them. OnTextChanged either shows those
 * favorites again or runs a cancellable search that fills _searchCollection, and Mode records
 * which of the two lists ItemsSource currently holds. A tap, completed text or back press each
 * ends in an AddressSelectedMessage, and tapping a saved point can also store it on the shared
 * session. Saved points can be renamed through a popup prompt, after which the list is fetched
 * again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Rg.Plugins.Popup.Services;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Networking;
using Taxi.Resx;
using Taxi.Views;
using Xamarin.Forms;

namespace Taxi.Presentation.Address
{
    /// <summary>
    /// Implements INotifyPropertyChanged itself; of its properties, only ItemsSource, SearchItem
    /// and Mode raise PropertyChanged, through OnPropertyChanged.
    /// </summary>
    public class FavoritePageViewModel : INotifyPropertyChanged
    {
        public ICommand NavigateBackCommand { get; }
        public ICommand SelectedItemCommand { get; }
        public ICommand TextCompletedCommand { get; }
        public ICommand TextChangedCommand { get; }
        public ICommand EditAddressCommand { get; }

        /// <summary>
        /// Starts empty so the bound list has a non-null source before RequestUserPoints finishes.
        /// </summary>
        private List<IPointOfInterest> _itemsSource = new List<IPointOfInterest>();

        private readonly ObservableRangeCollection<SearchPoint> _searchCollection =
            new ObservableRangeCollection<SearchPoint>();

        private readonly ObservableRangeCollection<UserPoint> _favoriteCollection =
            new ObservableRangeCollection<UserPoint>();

        /// <summary>
        /// Collaborators left null fall back to the shared singleton navigator and session and to a
        /// new FormsMessenger.
        /// </summary>
        public FavoritePageViewModel(bool forFinishAddress = false, TaxiNavigationStack navigator = null,
            IMessenger messenger = null, TaxiSession session = null)
        {
            _navigator = navigator ?? Core.Singletone<TaxiNavigationStack>.Instance;
            _messenger = messenger ?? new FormsMessenger();
            _session = session ?? Core.Singletone<TaxiSession>.Instance;
            UserLocationName = "";

            _cachedUserLocationName = _session.LocationName;
            _forFinishAddress = forFinishAddress;

            // The session's location name is prefilled only when it is a real name: not null, not
            // one of the two placeholder labels, and not when the page is for the finish address.
            if (_cachedUserLocationName != null &&
                _cachedUserLocationName != AppResources.WebStartPageSearchLabel &&
                _cachedUserLocationName != AppResources.WebStartPageFindAddressLabel &&
                !forFinishAddress)
            {
                UserLocationName = _cachedUserLocationName;
            }

            SelectedItemCommand = new Command(OnFavoritesItemTapped);
            TextChangedCommand = new Command(OnTextChanged);
            TextCompletedCommand = new Command(OnTextCompleted);
            NavigateBackCommand = new Command(OnBackButtonClicked);
            EditAddressCommand = new Command<IPointOfInterest>(OnEditAddress);

            // Starts loading without awaiting, so the constructor returns before saved points
            // arrive; a failed load shows an alert.
            RequestUserPoints();
        }

        public string UserLocationName { get; set; }


        public bool IsLoading { get; set; }

        public List<IPointOfInterest> ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                // Equals on a List compares references, so callers assign a freshly built list
                // each time to make the change be reported.
                if (Equals(_itemsSource, value)) return;
                _itemsSource = value;
                OnPropertyChanged(nameof(ItemsSource));
            }
        }

        private IPointOfInterest SearchItem
        {
            get { return _searchItem; }
            set
            {
                if (Equals(_searchItem, value)) return;
                _searchItem = value;
                OnPropertyChanged(nameof(SearchItem));
            }
        }

        private async void RequestUserPoints()
        {
            try
            {
                var points = await Core.Singletone<TaxiClient>.Instance.GetUserPointsWithCoordinatesAsync(Core.Singletone<UserDataManager>.Instance.Cookie);
                // A null result leaves the previous list and Mode untouched.
                if (points != null)
                {
                    _favoriteCollection.ReplaceRange(points);

                    // Copies the collection into a new list so the reference check in ItemsSource
                    // sees a change.
                    ItemsSource = new List<IPointOfInterest>(_favoriteCollection);
                    Mode = Mode.Favorite;
                }
            }
            catch (Exception e)
            {
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }

        private void OnFavoritesItemTapped(object selected)
        {
            if (selected is IPointOfInterest value)
            {
                // In Search mode the items come from _searchCollection, which is why the cast to
                // SearchPoint holds. A point without IsShouldReturn is kept as SearchItem and the
                // keyboard reopens, so the user can refine it before OnTextCompleted sends it.
                if (Mode == Mode.Search)
                {
                    _session.FavoriteAddress = null;
                    SearchItem = value;
                    if (((SearchPoint) value).IsShouldReturn)
                    {
                        _messenger.Send(new AddressSelectedMessage(value));
                    }
                    else
                    {
                        _messenger.Send(new ShowKeyboardMessage());
                    }
                }
                else
                {
                    // Only when the page is not for the finish address is the tapped saved point
                    // stored on the session.
                    if (!_forFinishAddress)
                    {
                        _session.FavoriteAddress = (UserPoint) value;
                    }

                    _messenger.Send(new AddressSelectedMessage(value));
                }

                UserLocationName = value.Name;
            }
        }

        private Mode Mode
        {
            get { return _mode; }
            set
            {
                if (_mode == value) return;
                _mode = value;
                OnPropertyChanged(nameof(Mode));
            }
        }      
        
        private async void OnTextChanged(object sender)
        {
            // Parameters that are not strings are ignored.
            if (!(sender is string newTextValue)) return;
            UserLocationName = newTextValue;
            // Keeps a previously tapped search point's name in step with edits, so OnTextCompleted
            // sends the edited text.
            if (SearchItem != null) SearchItem.Name = newTextValue;

            if (IsFav(newTextValue))
            {
                ItemsSource = new List<IPointOfInterest>(_favoriteCollection);
                Mode = Mode.Favorite;
            }
            else
            {
                try
                {
                    // Cancels the token of any earlier search before starting a new one. If the
                    // client honours the token, a search still running for older text ends in the
                    // ignored TaskCanceledException.
                    _searchWithCoordinatesCts?.Cancel();
                    _searchWithCoordinatesCts = new CancellationTokenSource();
                    var points =
                        await Core.Singletone<TaxiClient>.Instance.SearchWithCoordinatesAsync(newTextValue, Core.Singletone<UserDataManager>.Instance.Cookie,
                            _searchWithCoordinatesCts.Token);

                    // Only reached when the search returns without throwing; a cancelled or failed
                    // search leaves the current list and Mode as they were.
                    _searchCollection.ReplaceRange(points);
                    ItemsSource = new List<IPointOfInterest>(_searchCollection);
                    Mode = Mode.Search;
                }
                catch (TaskCanceledException e)
                {
                    // ignored
                }
                catch (Exception e)
                {
                    // ignored  
                }
            }
        }

        /// <summary>
        /// True for empty text, for text equal to the name cached at construction (OnTextChanged
        /// has already copied the new text into UserLocationName), or for an exact, case-sensitive
        /// match with a saved point's name. For example, typing "Home" when a saved point is named
        /// "Home" shows favorites instead of searching.
        /// </summary>
        private bool IsFav(string newTextValue)
        {
            return string.IsNullOrEmpty(newTextValue) ||
                   string.Equals(_cachedUserLocationName, UserLocationName) ||
                   _favoriteCollection?.FirstOrDefault(x => x.Name == newTextValue) != null;
        }

        private void OnTextCompleted(object obj)
        {
            // With nothing tapped, the typed text becomes a new SearchPoint and any favorite
            // stored on the session is cleared, since free text is not a saved point.
            if (SearchItem == null)
            {
                SearchItem = new SearchPoint
                {
                    Name = UserLocationName
                };
                _session.FavoriteAddress = null;
            }


            // Empty text sends nothing, though the SearchPoint just created stays as SearchItem.
            if (string.IsNullOrEmpty(SearchItem.Name)) return;

            _messenger.Send(new AddressSelectedMessage(SearchItem));
        }

        private readonly TaxiNavigationStack _navigator;
        private readonly IMessenger _messenger;
        private readonly TaxiSession _session;
        private readonly string _cachedUserLocationName;
        private readonly bool _forFinishAddress;
        private CancellationTokenSource _searchWithCoordinatesCts;
        private Mode _mode;
        private IPointOfInterest _searchItem;
        private PromptPopup _promptPopup;
        private UserPoint _pendingAddressToEdit;

        private void OnBackButtonClicked()
        {
            // Disposes the search token source and sends a selection message carrying null instead
            // of an address.
            _searchWithCoordinatesCts?.Dispose();
            _messenger.Send(new AddressSelectedMessage(null));
        }

        private void OnEditAddress(IPointOfInterest pointOfInterest)
        {
            // Only one prompt opens at a time: _promptPopup stays set until OnAddressEditConfirm
            // clears it.
            if (_promptPopup != null) return;
            _promptPopup = new PromptPopup(AppResources.PromptEditAddress, pointOfInterest.Name);
            _promptPopup.Closed += OnAddressEditConfirm;
            // Null when the edited item is not a UserPoint, which makes the confirm step send no
            // request.
            _pendingAddressToEdit = pointOfInterest as UserPoint;
            PopupNavigation.Instance.PushAsync(_promptPopup);
        }

        private async void OnAddressEditConfirm(object sender,PromptPopupArgs args)
        {
            // Pops the top popup only if the stack has one, so a prompt that has already left the
            // stack causes no pop.
            if (PopupNavigation.Instance.PopupStack.Any())
            {
                await PopupNavigation.Instance.PopAsync();
            }

            if (_promptPopup != null)
            {
                // Detaches the handler and clears the field so the next edit can open a new
                // prompt.
                _promptPopup.Closed -= OnAddressEditConfirm;
                _promptPopup = null;
            }

            // Unchanged or null text, or an item that is not a saved point, makes no request and
            // keeps _pendingAddressToEdit as it is.
            if (args.Text != null && _pendingAddressToEdit != null && _pendingAddressToEdit.Name != args.Text)
            {
                await RequestEditAddress(_pendingAddressToEdit?.Id, args.Text);
                _pendingAddressToEdit = null;
            }
        }

        /// <summary>
        /// IsLoading covers only the edit call: RequestUserPoints is async void and not awaited, so
        /// the list reload finishes after IsLoading is back to false. A failed edit also clears
        /// IsLoading and shows an alert.
        /// </summary>
        async Task RequestEditAddress(string id, string newName)
        {
            try
            {
                IsLoading = true;
                await Core.Singletone<TaxiClient>.Instance.EditUserPoint(id, newName);
                RequestUserPoints();
                IsLoading = false;
            }
            catch (Exception e)
            {
                IsLoading = false;
                await _navigator.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
