/*
 * Base view model for settings menu screens. It holds the menu list a page shows and turns each
 * item tap into a call to an overridable handler. It reports when the list is replaced through
 * INotifyPropertyChanged. Collaborators are optional constructor arguments that fall back to
 * shared instances. The subclasses here replace CurrentMenuItems with their own list and override
 * OnMenuItemClicked to store a choice, then move the selection mark with DeselectSelectedItem.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Core;
using Taxi.DataAccess;
using Taxi.Presentation.Settings.Menu;
using Xamarin.Forms;

namespace Taxi.Presentation.Settings {
    public class BaseSettingsViewModel : INotifyPropertyChanged, IDisposable {

        private ObservableCollection<MenuListItem> _currentMenuItems;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<MenuListItem> CurrentMenuItems {
            get { return _currentMenuItems; }
            protected set {
                // Static Equals compares references for this collection type, so assigning the
                // same instance again raises no PropertyChanged, and null on both sides also
                // counts as equal.
                if (Equals(_currentMenuItems, value)) {
                    return;
                }

                _currentMenuItems = value;
                OnPropertyChanged();
            }
        }

        public UserDataManager DataManager { get; }
        public SettingsManager SettingsManager { get; }

        public ICommand MenuItemClickedCommand { get; }

        public BaseSettingsViewModel(ObservableCollection<MenuListItem> items = null, SettingsManager settings = null, UserDataManager dataManager = null) {
            DataManager = dataManager ?? Singletone<UserDataManager>.Instance;
            SettingsManager = settings ?? Taxi.SettingsManager.Instance;

            // A null items argument yields an empty list, so CurrentMenuItems is non-null once the
            // base constructor ends; subclasses may assign it again afterwards.
            CurrentMenuItems = items ?? new ObservableCollection<MenuListItem>();
            // Each tap passes the tapped MenuListItem to the virtual handler, so a subclass only
            // overrides OnMenuItemClicked to react.
            MenuItemClickedCommand = new Command<MenuListItem>(OnMenuItemClicked);
        }

        protected virtual void OnMenuItemClicked(MenuListItem menuItem) {
        }

        public virtual void Dispose() {
        }

        protected void DeselectSelectedItem(ObservableCollection<MenuListItem> menuItems) {
            // Only the first item with Selected set is cleared; when none is selected the method
            // changes nothing.
            MenuListItem item = menuItems.FirstOrDefault(i => i.Selected);
            if (item != null) {
                item.Selected = false;
            }
        }

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this with no
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
