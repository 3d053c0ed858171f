/*
 * Settings page for choosing between two car classes. The menu is built with the selection mark on
 * the class stored in UserDataManager. A tap writes the matching code string back, moves the mark
 * to the tapped item and broadcasts PreferencesChangedMessage.
 */
using System.Collections.ObjectModel;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Presentation.Settings.Menu;
using Taxi.Resx;
using Taxi.Extension;
using Core;
using Xamarin.Forms;

namespace Taxi.Presentation.Settings {

    public class CarClassSettingsViewModel : BaseSettingsViewModel {
        private readonly IMessenger _messenger;

        public CarClassSettingsViewModel(ObservableCollection<MenuListItem> items = null, SettingsManager settings = null, 
            UserDataManager dataManager = null, IMessenger messenger = null) : base (items, settings, dataManager) {

            // With no messenger injected, a new FormsMessenger is created for this view model.
            _messenger = messenger ?? new FormsMessenger();
            // Replaces the empty list the base constructor assigned, so PropertyChanged is raised
            // a second time here.
            CurrentMenuItems = items ?? BuildCarClassMenuItems(DataManager.CarClass);
        }

        protected override void OnMenuItemClicked(MenuListItem menuItem) {
            string title = menuItem.Title;

            // Titles are matched against the same localized resource strings used in
            // BuildCarClassMenuItems; a title matching neither leaves CarClass unchanged but still
            // moves the selection and sends the message.
            if (title == AppResources.TripSettingsStandard) {
                DataManager.CarClass = "3";
            } else if (title == AppResources.TripSettingsBusiness) {
                DataManager.CarClass = "5";
            }

            DeselectSelectedItem(CurrentMenuItems);

            menuItem.Selected = true;
            _messenger.Send(new PreferencesChangedMessage());
        }

        /// <summary>
        /// The codes compared here are the same strings OnMenuItemClicked stores, so a stored class
        /// other than those two leaves both items unselected.
        /// </summary>
        private ObservableCollection<MenuListItem> BuildCarClassMenuItems(string selectedCarClass) {
            return new ObservableCollection<MenuListItem> {
                    new MenuListItem {
                        Title = AppResources.TripSettingsStandard,
                        IsSelectable = true,
                        Selected = selectedCarClass == "3"
                    },
                    new MenuListItem {
                        Title = AppResources.TripSettingsBusiness,
                        IsSelectable = true,
                        Selected = selectedCarClass == "5"
                    }
                };
        }
    }
}
