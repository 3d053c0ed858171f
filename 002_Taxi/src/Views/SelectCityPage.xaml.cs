/*
 * Page backed by SelectCityViewModel that turns the view model's city-selected message into its
 * own CitySelected event. It subscribes only after the view model finishes appearing and
 * unsubscribes on disappearing, so messages reach it only while it is shown.
 */
using System;
using FormsControls.Base;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Views
{
	public partial class SelectCityPage : ContentPage, IAnimationPage
	{
		readonly SelectCityViewModel _viewModel;

		public SelectCityPage()
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			BindingContext = _viewModel = new SelectCityViewModel(null);
		}

		public event EventHandler<CitySelectedEventArgs> CitySelected;

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			App.IsMainpage = false;

			await _viewModel.OnAppearing();

			// Because this runs after the await, a message sent while the view model is still
			// loading is not forwarded.
			MessagingCenter.Subscribe<SelectCityViewModel, City>(this, MessageKeys.CitySelected, OnCitySelected);
		}

		protected override void OnDisappearing()
		{
			MessagingCenter.Unsubscribe<SelectCityViewModel, City>(this, MessageKeys.CitySelected);

			base.OnDisappearing();
		}

		void OnCitySelected(SelectCityViewModel sender, City selectedCity)
		{
			// With no handler attached, the selection is dropped.
			CitySelected?.Invoke(this, new CitySelectedEventArgs
			{
				City = selectedCity
			});
		}

		public void OnAnimationStarted(bool isPopAnimation)
		{
		}

		public void OnAnimationFinished(bool isPopAnimation)
		{
		}

		/// <summary>
		/// Each read builds a new animation that slides in from the bottom.
		/// </summary>
		public IPageAnimation PageAnimation => new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromBottom };
	}
}
