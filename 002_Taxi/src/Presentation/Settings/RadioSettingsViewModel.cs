/*
 * Lists the radio stations returned by the server and stores the one the user picks. Init loads
 * the list asynchronously after construction, so CurrentMenuItems is filled only when the request
 * finishes. A failed or empty result sends a back navigation message instead. A pick stores the
 * station's id and name in DataManager and sends PreferencesChangedMessage, while the profile
 * itself is saved in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Taxi.DataAccess;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Networking;
using Taxi.Resx;

namespace Taxi.Presentation.Settings
{
    public class RadioSettingsViewModel : BaseSettingsViewModel
    {
        private readonly TaxiClient _taxiClient;
        private readonly IMessenger _messenger;
        private IList<RadioModel> _radioList;
        
        public RadioSettingsViewModel(ObservableCollection<Menu.MenuListItem> items = null,
            SettingsManager settings = null, UserDataManager dataManager = null, TaxiClient taxiClient = null, IMessenger messenger = null)
            : base(items, settings, dataManager)
        {
            _taxiClient = taxiClient ?? Core.Singletone<TaxiClient>.Instance;
            _messenger = messenger ?? new FormsMessenger();
            
            Init();
        }

        /// <summary>
        /// Marks the entry whose id equals the stored SelectedRadioId. If no station has that id,
        /// no entry is selected.
        /// </summary>
        protected async void Init()
        {
            _radioList = await GetRadioList();

            if (_radioList != null && _radioList.Any())
            {
                var selectedRadioId = DataManager.SelectedRadioId;
                var menuList = _radioList.Select(r => new Menu.MenuListItem
                {
                    Title = r.Name,
                    IsSelectable = true,
                    Selected = selectedRadioId == r.Id
                });
                CurrentMenuItems = new ObservableCollection<Menu.MenuListItem>(menuList);
            }
            else
                _messenger.Send(new MenuBackNavigationMessage());
        }
        
        /// <summary>
        /// The profile is saved when the screen is disposed, not on each click. A failed save is
        /// reported in an alert.
        /// </summary>
        public override async void Dispose()
        {
            try
            {
                await _taxiClient.SaveProfile();
            }
            catch (Exception)
            {
                await Core.Singletone<TaxiNavigationStack>.Instance.DisplayAlertAsync("", AppResources.RequestError, AppResources.DialogOk);
            }
        }

        protected override void OnMenuItemClicked(Menu.MenuListItem menuItem)
        {
            // Stations are matched by display name, so when two stations share a name, the first
            // one in the list wins.
            var selectedRadio = _radioList.FirstOrDefault(r => r.Name == menuItem.Title);

            if (selectedRadio != null)
            {
                DataManager.SelectedRadioId = selectedRadio.Id;
                DataManager.SelectedRadioName = selectedRadio.Name;

                DeselectSelectedItem(CurrentMenuItems);
                menuItem.Selected = true;

                _messenger.Send(new PreferencesChangedMessage());
            }
        }

        /// <summary>
        /// Any exception becomes null, which Init treats the same as an empty list.
        /// </summary>
        private async Task<IList<RadioModel>> GetRadioList()
        {
            try
            {
                return await _taxiClient.GetRadioListAsync();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
