/*
 * Lists stored cities as selectable items, with the currently selected city marked. The user's
 * choice is reported through MessagingCenter under CitySelected. Going back sends the same message
 * with a null City. OnAppearing must complete before a selection, because it fills both the list
 * and the cities that selections are matched against.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Taxi.DataAccess;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Navigation;
using Taxi.Presentation.Settings.Menu;
using Xamarin.Forms;

namespace Taxi.ViewModels
{
    public class SelectCityViewModel : INotifyPropertyChanged
    {
        private readonly UserDataManager _dataManager;
        
        public IList<MenuListItem> CityNames { get; set; }
        
        private IEnumerable<City> _cities;
        private MenuListItem _selectedCityItem;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand GoBackCommand { get; }
        
        public ICommand CitySelectedCommand { get; }
        
        public SelectCityViewModel(UserDataManager dataManager = default)
        {
            // Falls back to the shared UserDataManager singleton when none is passed in.
            _dataManager = dataManager ?? Core.Singletone<UserDataManager>.Instance;
            GoBackCommand = new Command(OnGoBackClicked);
            CitySelectedCommand = new Command(OnCitySelected);
        }
        
        public async Task OnAppearing()
        {
            _cities = _dataManager.Cities;
            var selectedCity = await _dataManager.GetSelectedCity();
            // Each city becomes one selectable item, marked when its id equals the selected city's
            // id.
            CityNames = _cities
                .Select(city => new MenuListItem()
                {
                    Title = city.Name,
                    Selected = city.Id == selectedCity.Id,
                    IsSelectable = true
                })
                .ToList();

            // Kept so the previous mark can be cleared when another item is chosen.
            _selectedCityItem = CityNames.FirstOrDefault(item => item.Selected);
        }
        
        private void OnGoBackClicked()
        {
            // A null City tells listeners the screen was left without a choice.
            MessagingCenter.Send(this, MessageKeys.CitySelected, null as City);
        }
        
        private async void OnCitySelected(object args)
        {
            // Arguments that are not menu items are ignored.
            if (!(args is MenuListItem item))
            {
                return;
            }

            if (_selectedCityItem != null)
            {
                _selectedCityItem.Selected = false;
            }

            item.Selected = true;
            _selectedCityItem = item;

            // Matched by title. With duplicate names the first city wins, and no match sends null.
            var selectedCity = _cities.FirstOrDefault(city => city.Name == _selectedCityItem.Title);
            // The message is sent 300 ms after the item's Selected mark changes.
            await Task.Delay(300);
            MessagingCenter.Send(this, MessageKeys.CitySelected, selectedCity);
        }
    }
}
