/*
 * Keeps the settings side menu's title and back-button visibility in step with a MenuNavigator,
 * driven by messenger messages. A login message resets the menu to MAIN. Navigation and back
 * messages are posted to the main thread and forwarded to the navigator, after which the title and
 * button state are set from the requested or current menu type. The hide command only sends a
 * HideSettingsMessage and leaves closing the menu to whoever handles it.
 */
namespace Taxi.Presentation.Main.SettingsSideMenu
{
    using System.ComponentModel;
    using System.Windows.Input;
    using PropertyChanged;
    using Taxi.Messaging;
    using Taxi.Messaging.messages;
    using Taxi.Presentation.Settings.Menu;
    using Taxi.Resx;
    using Xamarin.Forms;

    [AddINotifyPropertyChangedInterface]
    public class MainSideMenuViewModel : INotifyPropertyChanged
    {
        private readonly MenuNavigator _menuNavigator;
        private readonly IMessenger _messenger;

        public MainSideMenuViewModel(MenuNavigator menuNavigator, IMessenger messenger = null)
        {
            _menuNavigator = menuNavigator;
            // A null messenger falls back to a new FormsMessenger, so callers may leave the
            // argument out.
            _messenger = messenger ?? new FormsMessenger();

            HideMenuCommand = new Command(OnHideMenuClicked);
            BackButtonCommand = new Command(OnBackButtonClicked);

            // Each handler posts its work with Device.BeginInvokeOnMainThread, because it changes
            // bound properties and the navigator's view tree, which belong to the UI thread.
            _messenger.Subscribe<LoggedInMessage>(this, (sender, message) =>
            {
                Device.BeginInvokeOnMainThread(Init);
            });

            _messenger.Subscribe<MenuNavigationMessage>(this, (sender, message) =>
            {
                Device.BeginInvokeOnMainThread(() => OnMenuItemClicked(message));
            });

            _messenger.Subscribe<MenuBackNavigationMessage>(this, (sender, message) =>
            {
                Device.BeginInvokeOnMainThread(OnBackButtonClicked);
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string MenuTitle { get; set; }

        public bool IsBackButtonVisible { get; set; }

        public ICommand BackButtonCommand { get; }

        public ICommand MenuItemClickedCommand { get; }

        public ICommand HideMenuCommand { get; }

        public void Init()
        {
            MenuTitle = AppResources.SettingsTitle;
            IsBackButtonVisible = false;
            // Clearing first empties both back stacks, so MAIN is no longer current and ShowMenu
            // does not skip it as a repeat request.
            _menuNavigator.ClearStack();
            _menuNavigator.ShowMenu(MenuItemType.MAIN);
        }

        private void OnHideMenuClicked()
        {
            _messenger.Send(new HideSettingsMessage());
        }

        private void OnMenuItemClicked(MenuNavigationMessage message)
        {
            MenuItemType itemType = message.MenuToShow;
            // The back button shows on any menu except MAIN. It is set before ShowMenu, so it
            // changes even when the navigator ignores the request.
            IsBackButtonVisible = itemType != MenuItemType.MAIN;
            // WEB_VIEW takes both its title and its URL path from the message. Every other type
            // gets its title from GetTitle on the type.
            if (itemType == MenuItemType.WEB_VIEW)
            {
                MenuTitle = message.Title;
                _menuNavigator.ShowMenu(itemType, message.UrlPath);
            }
            else
            {
                MenuTitle = itemType.GetTitle();
                _menuNavigator.ShowMenu(itemType);
            }
        }

        public void OnBackButtonClicked()
        {
            // ShowPreviousMenu is async void, but it pops the type stack before its first await.
            // CurrentMenu is therefore already the menu underneath when the title and button are
            // read here.
            _menuNavigator.ShowPreviousMenu();

            MenuTitle = _menuNavigator.CurrentMenu.GetTitle();
            IsBackButtonVisible = _menuNavigator.CurrentMenu != MenuItemType.MAIN;
        }
    }
}
