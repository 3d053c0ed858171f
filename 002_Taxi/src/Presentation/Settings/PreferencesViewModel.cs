/*
 * Presents trip preferences as a mixed list: on/off entries that write straight to
 * SettingsManager, and entries that open a sub-screen by sending a MenuNavigationMessage. The
 * radio, notification and language entries show the current choice as a subtitle. For that reason
 * the whole list is rebuilt whenever PreferencesChangedMessage arrives, which the radio and
 * notification screens send after a change. The subscription lasts until Dispose.
 */
using System.Collections.ObjectModel;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Presentation.Main.SettingsSideMenu;
using Taxi.Resx;

namespace Taxi.Presentation.Settings
{
    public class PreferencesViewModel : BaseSettingsViewModel
    {
        private readonly IMessenger _messenger;
        
        public PreferencesViewModel(ObservableCollection<Menu.MenuListItem> items = null, SettingsManager settings = null,
            UserDataManager dataManager = null, IMessenger messenger = null)
            : base(items, settings, dataManager)
        {
            _messenger = messenger ?? new FormsMessenger();
            // Supplied items are used only for the first display. The first
            // PreferencesChangedMessage replaces them with a freshly built list.
            CurrentMenuItems = items ?? BuildPreferencesMenuItems();

            _messenger.Subscribe<PreferencesChangedMessage>(this, (sender, args) =>
            {
                CurrentMenuItems = BuildPreferencesMenuItems();
            });
        }

        public override void Dispose()
        {
            _messenger.Unsubscribe<PreferencesChangedMessage>(this);
        }

        /// <summary>
        /// A tap first flips the item's Selected flag, then uses the new value for the matching
        /// setting. Example: tapping an unchecked don't-call entry sets both Selected and
        /// SettingsManager.DontCall to true, and tapping it again sets both back to false. The flip
        /// happens before the title is examined, so entries that open a sub-screen are flipped too.
        /// </summary>
        protected override void OnMenuItemClicked(Menu.MenuListItem menuItem)
        {
            if (menuItem == null)
                return;

            var title = menuItem.Title;

            var preferenceEnabled = !menuItem.Selected;
            menuItem.Selected = preferenceEnabled;

            if (title == AppResources.TripSettingsDontCallMe)
                SettingsManager.DontCall = preferenceEnabled;
            else if (title == AppResources.TripSettingsDontSpeak)
                SettingsManager.DontSpeak = preferenceEnabled;
            else if (title == AppResources.SettingsEnglishDriver)
                SettingsManager.EnglishDriver = preferenceEnabled;
            else if (title == AppResources.SettingsBelt)
                SettingsManager.Belt = preferenceEnabled;
            else if (title == AppResources.ICantHear)
                SettingsManager.Deaf = preferenceEnabled;
            else if (title == AppResources.CarClass)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.CAR_CLASS));
            else if (title == AppResources.RadioTitle)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.RADIO));
            else if (title == AppResources.NotificationOptionsTitle)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.NOTIFICATIONS));
            else if (title == AppResources.SettingsSelectLanguage)
                _messenger.Send(new MenuNavigationMessage(MenuItemType.LANGUAGE));
        }

        /// <summary>
        /// Each call reads the current stored values, so checkmarks and subtitles match storage at
        /// the moment of the build. The radio subtitle is the name the radio screen stores in
        /// DataManager.
        /// </summary>
        private ObservableCollection<Menu.MenuListItem> BuildPreferencesMenuItems()
        {
            return new ObservableCollection<Menu.MenuListItem>
            {
                new Menu.MenuListItem
                {
                    Title = AppResources.RadioTitle,
                    Subtitle = DataManager.SelectedRadioName,
                    HasSubmenus = true,
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.NotificationOptionsTitle,
                    Subtitle = NotificationTypeToName(SettingsManager.NotificationType),
                    HasSubmenus = true
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.TripSettingsDontCallMe,
                    IsSelectable = true,
                    Selected = SettingsManager.DontCall
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.TripSettingsDontSpeak,
                    IsSelectable = true,
                    Selected = SettingsManager.DontSpeak
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.SettingsEnglishDriver,
                    IsSelectable = true,
                    Selected = SettingsManager.EnglishDriver
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.SettingsBelt,
                    IsSelectable = true,
                    Selected = SettingsManager.Belt
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.ICantHear,
                    IsSelectable = true,
                    Selected = SettingsManager.Deaf
                },
                new Menu.MenuListItem
                {
                    Title = AppResources.SettingsSelectLanguage,
                    Subtitle = LanguageToLocalizedString(SettingsManager.Language),
                    HasSubmenus = true
                }
            };
        }

        /// <summary>
        /// Maps the stored type to its localized option title. Any value outside the listed cases
        /// shows as the none option.
        /// </summary>
        private string NotificationTypeToName(NotificationType notificationType)
        {
            switch (notificationType)
            {
                case NotificationType.NotSet:
                    return AppResources.NotificationOptionNone;
                case NotificationType.Push:
                    return AppResources.NotificationOptionPush;
                case NotificationType.PhoneCall:
                    return AppResources.NotificationOptionPhoneCall;
                case NotificationType.Sms:
                    return AppResources.NotificationOptionSms;
                case NotificationType.TelegramBot :
                    return AppResources.NotificationOptionTelegram;
                case NotificationType.Viber :
                    return AppResources.NotificationOptionViber;
                default:
                    return AppResources.NotificationOptionNone;
            }
        }
        
        /// <summary>
        /// Each language name is written in that language itself, not localized through resources.
        /// An unlisted language shows as Russian.
        /// </summary>
        private string LanguageToLocalizedString(Language language)
        {
            switch (language)
            {
                case Language.English:
                    return "English";
                case Language.Russian:
                    return "Русский";
                case Language.Ukrainian:
                    return "Українська";
                case Language.Azerbaijani:
                    return "Azerbaijani";
                case Language.French:
                    return "Français";
                default:
                    return "Русский";
            }
        }
    }
}
