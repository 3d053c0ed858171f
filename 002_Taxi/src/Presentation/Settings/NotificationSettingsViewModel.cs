/*
 * Shows the notification channels as a single-choice list and writes the chosen channel to
 * SettingsManager. A tap on an ordinary option stores the type, moves the selection mark and sends
 * PreferencesChangedMessage, so listeners such as the preferences screen can refresh. Telegram is
 * handled separately. If the user has no Telegram link yet, the choice waits for a
 * NotificationViaTelegramConfirmed message, which the constructor subscribes to and Dispose
 * unsubscribes from.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Networking;
using Taxi.Resx;
using Xamarin.Forms;

namespace Taxi.Presentation.Settings
{
    public class NotificationSettingsViewModel : BaseSettingsViewModel
    {
        private readonly TaxiSession _session;
        private readonly TaxiNavigationStack _navigator;
        private readonly IMessenger _messenger;

        public NotificationSettingsViewModel(ObservableCollection<Menu.MenuListItem> items = null,
            SettingsManager settings = null, UserDataManager dataManager = null, TaxiSession session = null,
            TaxiNavigationStack navigator = null, IMessenger messenger = null)
            : base(items, settings, dataManager)
        {
            _session = session ?? Core.Singletone<TaxiSession>.Instance;
            _navigator = navigator ?? Core.Singletone<TaxiNavigationStack>.Instance;
            _messenger = messenger ?? new FormsMessenger();
            
            // When no items are passed in, the list is built from the stored type, the current
            // city's phone-call flag and whether a user model exists. This path needs
            // _session.CurrentCity to be non-null.
            CurrentMenuItems = items ?? BuildNotificationsMenuItems(
                    SettingsManager.NotificationType,
                    _session.CurrentCity.PhoneNotificationTypeEnabled,
                    _session.UserModel != null);

            _messenger.Subscribe<NotificationViaTelegramConfirmed>(this, (sender, args) =>
            {
                OnTelegramConfirmed();
            });
        }

        public override void Dispose()
        {
            _messenger.Unsubscribe<NotificationViaTelegramConfirmed>(this);
        }

        /// <summary>
        /// The Telegram branch returns early, so it skips the selection change and the message
        /// below. Those steps happen later, in CheckIfUserAuthorizedInTelegram or
        /// OnTelegramConfirmed.
        /// </summary>
        protected override void OnMenuItemClicked(Menu.MenuListItem menuItem)
        {
            var title = menuItem.Title;

            if (title == AppResources.NotificationOptionNone)
                SettingsManager.NotificationType = NotificationType.NotSet;
            else if (title == AppResources.NotificationOptionPush)
                SettingsManager.NotificationType = NotificationType.Push;
            else if (title == AppResources.NotificationOptionSms)
                SettingsManager.NotificationType = NotificationType.Sms;
            else if (title == AppResources.NotificationOptionPhoneCall)
                SettingsManager.NotificationType = NotificationType.PhoneCall;
            else if (title == AppResources.NotificationOptionViber)
                SettingsManager.NotificationType = NotificationType.Viber;
            else if (title == AppResources.NotificationOptionTelegram)
            {
                CheckIfUserAuthorizedInTelegram();
                return;
            }

            DeselectSelectedItem(CurrentMenuItems);
            menuItem.Selected = true;

            _messenger.Send(new PreferencesChangedMessage());
        }

        /// <summary>
        /// Relies on _session.UserModel being set. That holds when the list came from
        /// BuildNotificationsMenuItems, which adds the Telegram entry only for a logged-in user.
        /// </summary>
        private async void CheckIfUserAuthorizedInTelegram()
        {
            if (!_session.UserModel.HasTelegram)
            {
                var confirmAdd = await _navigator.DisplayAlertWithConfirmation(
                    AppResources.TelegramNotificationOptionAlert,
                    AppResources.TelegramNotificationOptionDialogConfirm,
                    AppResources.DialogCancel);

                // On confirmation, the pending flag is stored and the bot page is opened outside
                // the app. The menu selection stays as it was until the confirmation message
                // arrives.
                if (confirmAdd)
                {
                    DataManager.HasPendingTelegramConfirmation = true;
                    Device.OpenUri(new System.Uri("https://t.me/example_ride_bot/"));
                }
            }
            else
            {
                // A user already linked to Telegram gets the selection and the TelegramBot type at
                // once.
                DeselectSelectedItem(CurrentMenuItems);

                CurrentMenuItems.First(x => x.Title == AppResources.NotificationOptionTelegram).Selected = true;
                SettingsManager.NotificationType = NotificationType.TelegramBot;
            }
        }

        /// <summary>
        /// Runs when NotificationViaTelegramConfirmed arrives. First needs a Telegram entry in the
        /// current list and throws if there is none.
        /// </summary>
        private void OnTelegramConfirmed()
        {
            DeselectSelectedItem(CurrentMenuItems);
            CurrentMenuItems.First(x => x.Title == AppResources.NotificationOptionTelegram).Selected = true;
            _messenger.Send(new PreferencesChangedMessage());
        }

        /// <summary>
        /// None, push and SMS are always present. Phone call is added only when the city allows it,
        /// and Telegram then Viber only for a logged-in user. At most one entry is selected, the
        /// one matching the stored type. For example, a stored PhoneCall type in a city without
        /// phone calls leaves every entry unselected.
        /// </summary>
        private ObservableCollection<Menu.MenuListItem> BuildNotificationsMenuItems(
            NotificationType selectedNotificationType, bool isPhoneNotificationEnabled, bool isUserLoggedIn)
        {
            var items = new ObservableCollection<Menu.MenuListItem>()
            {
                new Menu.MenuListItem()
                {
                    Title = AppResources.NotificationOptionNone,
                    IsSelectable = true,
                    Selected = selectedNotificationType == NotificationType.NotSet
                },
                new Menu.MenuListItem()
                {
                    Title = AppResources.NotificationOptionPush,
                    IsSelectable = true,
                    Selected = selectedNotificationType == NotificationType.Push
                },
                new Menu.MenuListItem()
                {
                    Title = AppResources.NotificationOptionSms,
                    IsSelectable = true,
                    Selected = selectedNotificationType == NotificationType.Sms
                },
            };

            if (isPhoneNotificationEnabled)
            {
                items.Add(new Menu.MenuListItem()
                {
                    Title = AppResources.NotificationOptionPhoneCall,
                    IsSelectable = true,
                    Selected = selectedNotificationType == NotificationType.PhoneCall
                });
            }

            if (isUserLoggedIn)
            {
                items.Add(new Menu.MenuListItem()
                {
                    Title = AppResources.NotificationOptionTelegram,
                    IsSelectable = true,
                    Selected = selectedNotificationType == NotificationType.TelegramBot
                });
                items.Add(new Menu.MenuListItem()
                {
                    Title = AppResources.NotificationOptionViber,
                    IsSelectable = true,
                    Selected = selectedNotificationType == NotificationType.Viber
                });
            }

            return items;
        }
    }
}
