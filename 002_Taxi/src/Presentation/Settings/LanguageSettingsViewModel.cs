/*
 * Settings page for the app language that lists five languages with the current one marked. A tap
 * on a different language stores it in SettingsManager, flags the session to reload startup data,
 * switches the localization locale and moves the selection mark. It then notifies the rest of the
 * app through messages. Menu titles double as keys: FromLocalizedString maps each fixed title
 * built in BuildLanguageMenuItems back to a Language value, so the two lists must stay in step.
 */
using System.Collections.ObjectModel;
using Core;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Extension;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Networking;
using Taxi.Presentation.Settings.Menu;
using Xamarin.Forms;
namespace Taxi.Presentation.Settings
{
    public class LanguageSettingsViewModel : BaseSettingsViewModel
    {
        private readonly TaxiSession _session;
        private readonly IMessenger _messenger;

        public LanguageSettingsViewModel(ObservableCollection<MenuListItem> items = null, SettingsManager settings = null,
            UserDataManager dataManager = null, TaxiSession session = null, IMessenger messenger = null) : base(items, settings, dataManager)
        {
            // Falls back to the shared TaxiSession instance, the same one whose
            // NeedReloadStartupData flag is set on a language change.
            _session = session ?? Singletone<TaxiSession>.Instance;
            _messenger = messenger ?? new FormsMessenger();

            CurrentMenuItems = items ?? BuildLanguageMenuItems(SettingsManager.Language);
        }

        protected override void OnMenuItemClicked(MenuListItem menuItem)
        {
            // Titles outside the five known ones map to Language.Unknown.
            Language language = FromLocalizedString(menuItem.Title);
            // Tapping the language that is already active does nothing: no locale switch, no
            // reload and no messages.
            if (language == SettingsManager.Language) {
                return;
            }

            SettingsManager.Language = language;
            // Only sets the flag on the session; any reload is left to code that reads
            // NeedReloadStartupData.
            _session.NeedReloadStartupData = true;
            L10n.SetLocale(language.Locale());
            DeselectSelectedItem(CurrentMenuItems);
            menuItem.Selected = true;

            // Only on Android is the main controller fetched from DependencyService and asked to
            // Reload; other platforms get only the messages below.
            if (Device.RuntimePlatform == Device.Android) {
                DependencyService.Get<IMainController>().Reload();
            }

            // Settings are hidden first, then LanguageChangedMessage carries the new value to
            // listeners.
            _messenger.Send(new HideSettingsMessage());
            _messenger.Send(new LanguageChangedMessage(language));
        }

        /// <summary>
        /// Titles are fixed strings, not resource lookups, so the list reads the same under any
        /// locale; each must match a case in FromLocalizedString exactly.
        /// </summary>
        private ObservableCollection<MenuListItem> BuildLanguageMenuItems(Language selectedLanguage)
        {
            return new ObservableCollection<MenuListItem> {
                    new MenuListItem {
                        Title = "Azerbaijani",
                        IsSelectable = true,
                        Selected = selectedLanguage == Language.Azerbaijani
                    },
                    new MenuListItem {
                        Title = "Русский",
                        IsSelectable = true,
                        Selected = selectedLanguage == Language.Russian
                    },
                    new MenuListItem {
                        Title = "Українська",
                        IsSelectable = true,
                        Selected = selectedLanguage == Language.Ukrainian
                    },
                    new MenuListItem {
                        Title = "English",
                        IsSelectable = true,
                        Selected = selectedLanguage == Language.English
                    },
                    new MenuListItem {
                        Title = "Français",
                        IsSelectable = true,
                        Selected = selectedLanguage == Language.French
                    }
                };
        }

        private Language FromLocalizedString(string language)
        {
            // Exact, case-sensitive match; for example "English" yields Language.English, while
            // "english" falls through to Language.Unknown.
            switch (language) {
                case "English":
                    return Language.English;
                case "Русский":
                    return Language.Russian;
                case "Українська":
                    return Language.Ukrainian;
                case "Azerbaijani":
                    return Language.Azerbaijani;
                case "Français":
                    return Language.French;
                default:
                    return Language.Unknown;
            }
        }
    }
}
