/*
 * Builds the top-level settings menu and turns taps on it into navigation messages. Init reads
 * registration state and the session's phone number, then rebuilds the item list. It runs once in
 * the constructor and again whenever a language change, login or logout message arrives, so titles
 * and enabled flags follow the current language and account. Taps are routed by comparing item
 * titles with localized resource strings, and a title that matches no known entry falls through to
 * the web view lookup. The three subscriptions stay live until Dispose removes them.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Networking;
using Taxi.Presentation.Main.SettingsSideMenu;
using Taxi.Resx;
using Xamarin.Forms;

namespace Taxi.Presentation.Settings
{
    public class MainSettingsViewModel : BaseSettingsViewModel
    {
        private readonly TaxiSession _session;
        private readonly UserDataManager _dataManager;
        private readonly IMessenger _messenger;
        private readonly TaxiNavigationStack _navigator;
        /// <summary>
        /// Last list built by Init. It is also assigned to CurrentMenuItems, which is the list the
        /// view shows.
        /// </summary>
        private ObservableCollection<Menu.MenuListItem> _mainMenuItems;

        /// <summary>
        /// A null argument is replaced by a shared singleton, except the messenger, which becomes a
        /// new FormsMessenger. The dataManager argument goes to the base class and is also resolved
        /// here on its own.
        /// </summary>
        public MainSettingsViewModel(SettingsManager settings = null, UserDataManager dataManager = null,
            TaxiSession session = null, IMessenger messenger = null, TaxiNavigationStack navigator = null)
            : base(settings: settings, dataManager: dataManager)
        {
            _session = session ?? Core.Singletone<TaxiSession>.Instance;
            _dataManager = dataManager ?? Core.Singletone<UserDataManager>.Instance;
            _messenger = messenger ?? new FormsMessenger();
            _navigator = navigator ?? Core.Singletone<TaxiNavigationStack>.Instance;

            RegisterCommand = new Command(OnRegisterClicked);
            DeleteAccountCommand = new Command(OnDeleteAccountClicked);

            // All three messages lead to a full rebuild, because titles come from AppResources in
            // the current language and enabled flags depend on whether the user is registered.
            _messenger.Subscribe<LanguageChangedMessage>(this, (sender, message) => { Init(); });
            _messenger.Subscribe<LoggedInMessage>(this, (sender, message) => { Init(); });
            _messenger.Subscribe<LoggedOutMessage>(this, (sender, message) => { Init(); });

            Init();
        }
        
        private bool _isRegistered;
        public bool IsRegistered
        {
            get => _isRegistered;
            set
            {
                // An unchanged value raises no notification, so repeated Init calls only signal
                // real changes.
                if (_isRegistered == value) return;
                _isRegistered = value;
                OnPropertyChanged();
            }
        }

        private string _phoneNumber;
        public string PhoneNumber
        {
            get => _phoneNumber;
            set
            {
                // Compares ordinally. Two nulls count as equal, so a session without a user model
                // does not re-raise the event on each Init.
                if (string.Equals(_phoneNumber, value, StringComparison.Ordinal)) return;
                _phoneNumber = value;
                OnPropertyChanged();
            }
        }

        public ICommand DeleteAccountCommand { get; }
        public ICommand RegisterCommand { get; }
        
        /// <summary>
        /// Order matters here: IsRegistered is assigned before the build because
        /// BuildSettingsMenuItems reads it for the enabled flags. A new collection replaces the old
        /// one instead of being edited in place. PhoneNumber becomes null when the session has no
        /// user model.
        /// </summary>
        public void Init()
        {
            IsRegistered = _dataManager.IsRegistered;
            PhoneNumber = _session.UserModel?.PhoneNumber;
            _mainMenuItems = BuildSettingsMenuItems();
            CurrentMenuItems = _mainMenuItems;
        }

        public override void Dispose()
        {
            _messenger.Unsubscribe<LanguageChangedMessage>(this);
            _messenger.Unsubscribe<LoggedInMessage>(this);
            _messenger.Unsubscribe<LoggedOutMessage>(this);
        }

        /// <summary>
        /// Disabled entries are ignored before any routing, for example the registration-only ones
        /// while the user is unregistered.
        /// </summary>
        protected override void OnMenuItemClicked(Menu.MenuListItem menuItem)
        {
            if (!menuItem.IsEnabled)
                return;

            OnSettingsItemClicked(menuItem.Title);
        }

        /// <summary>
        /// Checks run from top to bottom and the first matching title wins. Registration-only
        /// entries check DataManager.IsRegistered again at tap time. When it is false, such a title
        /// continues down the chain and ends in ShowWebView, which does nothing unless a web view
        /// item has the same title.
        /// </summary>
        private void OnSettingsItemClicked(string menuItemTitle)
        {
            var registered = DataManager.IsRegistered;

            if (menuItemTitle == AppResources.SettingsAndPreferences && registered)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.PREFERENCES));
            else if (menuItemTitle == AppResources.MenuPrice)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.PRICE));
            else if (menuItemTitle == AppResources.SettingsAccountsCard && registered)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.ACCOUNT_AND_CARDS));
            else if (menuItemTitle == AppResources.OrdersHistoryTitle && registered)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.HISTORY));
            else if (menuItemTitle == AppResources.FeedbackTitle)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.FEEDBACK));
            else if (menuItemTitle == AppResources.FamilyPageTitle)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.FAMILY));
            else if (menuItemTitle == AppResources.ForBusiness)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.BUSINESS));
            else if (menuItemTitle == _session.CurrentCity?.Cashback)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.CASHBACK));
            else if (menuItemTitle == AppResources.BonusPageTitle)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.BONUS));
            else
                ShowWebView(menuItemTitle);
        }

        /// <summary>
        /// Three fixed entries come first: preferences, price, and account and cards. Then comes
        /// one entry per web view item in the data manager's order, then optional cashback, bonus
        /// and feedback entries. Example: two web view items, a city with a cashback title and
        /// bonus disabled, and feedback enabled give 3 + 2 + 1 + 0 + 1 = 7 entries.
        /// </summary>
        private ObservableCollection<Menu.MenuListItem> BuildSettingsMenuItems()
        {
            var settingsMenu = new ObservableCollection<Menu.MenuListItem>
            {
                new Menu.MenuListItem
                {
                    Title = AppResources.SettingsAndPreferences,
                    IsEnabled = IsRegistered,
                    HasSubmenus = true
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.MenuPrice,
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.SettingsAccountsCard,
                    IsEnabled = IsRegistered
                }
            };

            _dataManager.WebViewMenuItems.ForEach(menuItem =>
            {
                settingsMenu.Add(new Menu.MenuListItem
                {
                    Title = menuItem.Title,
                    IsEnabled = IsRegistered
                });
            });
            
            // The cashback entry takes the city's own string as its title, and
            // OnSettingsItemClicked compares against that same string. A null city or an empty
            // string adds nothing.
            var cashbackItemTitle = _session.CurrentCity?.Cashback;
            if (!string.IsNullOrEmpty(cashbackItemTitle))
            {
                settingsMenu.Add(new Menu.MenuListItem
                {
                    Title = cashbackItemTitle,
                    IsEnabled = true
                });
            }
            
            // A missing city counts as bonus disabled.
            if (_session.CurrentCity?.BonusEnabled ?? false)
            {
                settingsMenu.Add(new Menu.MenuListItem
                {
                    Title = AppResources.BonusPageTitle,
                    IsEnabled = true
                });
            }
            
            if (_dataManager.IsSendFeedbackEnabled)
            {
                settingsMenu.Add(new Menu.MenuListItem
                {
                    Title = AppResources.FeedbackTitle
                });
            }

            return settingsMenu;
        }

        /// <summary>
        /// Sends the hide request for the settings menu, then waits 300 ms before starting
        /// navigation to the registration page.
        /// </summary>
        private async void OnRegisterClicked()
        {
            OnHideMenuClicked();
            await System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(300));
            await _navigator.NavigateToRegister(true);
        }

        /// <summary>
        /// Nothing changes unless the user confirms. Clearing the cookie and the session's user
        /// model, then broadcasting LoggedOutMessage, lets other subscribers react to the logout.
        /// The explicit Init rebuilds this menu without depending on this instance's own
        /// LoggedOutMessage subscription.
        /// </summary>
        private async void OnDeleteAccountClicked()
        {
            var result = await Application.Current.MainPage.DisplayAlert(
                string.Empty,
                AppResources.AlertDeleteUser,
                AppResources.AlertYes,
                AppResources.AlertNo);

            if (!result)
                return;

            _dataManager.Cookie = null;
            _session.UserModel = null;

            _messenger.Send(new LoggedOutMessage());

            Init();

            OnHideMenuClicked();
        }

        private void OnHideMenuClicked()
        {
            _messenger.Send(new HideSettingsMessage());
        }

        /// <summary>
        /// Finds the first web view item whose title equals the tapped one exactly. If none
        /// matches, nothing is sent; otherwise the item's title and URL are sent for navigation.
        /// </summary>
        private void ShowWebView(string menuItemTitle)
        {
            var webViewMenuItem = _dataManager.WebViewMenuItems.Find(i => i.Title == menuItemTitle);
            if (webViewMenuItem == null)
                return;

            _messenger.Send(new MenuNavigationMessage(webViewMenuItem.Title, webViewMenuItem.Url));
        }
    }
}
