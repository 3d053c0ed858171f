/*
 * Sizes the main list to fit its items each time its items source is set, binds a newly created
 * view model, and releases it on Dispose.
 */
using System;

using Xamarin.Forms;

namespace Taxi.Presentation.Settings
{
	public partial class MainSettingsView : ContentView, IDisposable
	{
		public MainSettingsView()
		{
			InitializeComponent();

			MainList.PropertyChanged += (sender, property) =>
			{
				if (property.PropertyName == ItemsView.ItemsSourceProperty.PropertyName)
				{
					// A null source or one of another type counts as zero items, which collapses
					// the list.
					var itemsCount = (MainList.ItemsSource as System.Collections.ObjectModel.ObservableCollection<Menu.MenuListItem>)?.Count ?? 0;
					var itemHeight = 56;

					// For example, 3 items give a height of 168.
					MainList.HeightRequest = itemsCount * itemHeight;
				}
			};

			this.BindingContext = _viewModel = new MainSettingsViewModel(null, null, null, null, null);
		}

		private readonly MainSettingsViewModel _viewModel;

		public void Dispose()
		{
			_viewModel.Dispose();
			this.BindingContext = null;
		}
	}
}
