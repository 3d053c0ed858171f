/*
 * Builds a right-side slide-out menu sized from the device screen and binds it to a view model
 * that navigates inside MainContainerView. The view model is reset to its start state on first
 * appearance and again shortly after each hide.
 */
using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SlideOverKit;
using Taxi.DeviceFeature;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Main.SettingsSideMenu
{
	public partial class MainSideMenu : SlideMenuView
	{
		private readonly MainSideMenuViewModel _viewModel;
		private readonly IScreenInfo _screenInfo;

		private bool _initialized;

		public MainSideMenu()
		{
			InitializeComponent();

			_screenInfo = DependencyService.Get<IScreenInfo>();

			IsFullScreen = false;
			IsAlwaysOnTop = true;

			// The menu takes 93% of the screen width; on a 400-unit-wide screen this gives 372,
			// and the same value is handed to MenuNavigator.
			var width = _screenInfo.GetSrceenSize().Width * 0.93;

			HeightRequest = _screenInfo.GetSrceenSize().Height;
			WidthRequest = width;

			MenuOrientations = MenuOrientation.HorizontalRight;
			AnimationDurationMillisecond = 350;
			BackgroundColor = Color.White;
			BackgroundViewColor = Color.Transparent;
			EnableBackgroundOverlay = true;

			var menuNavigator = new MenuNavigator(width, MainContainerView);
			BindingContext = _viewModel = new MainSideMenuViewModel(menuNavigator);
		}

		public override void OnAppearing()
		{
			base.OnAppearing();
			// The flag limits this Init call to the first appearance; later resets come from the
			// hide handler below.
			if (!_initialized)
			{
				_initialized = true;
				_viewModel.Init();
			}
		}

		protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Reacts only when IsShown changes to false.
			if (propertyName == IsShownProperty.PropertyName && !IsShown)
			{
				// Waits 150 ms after the menu reports hidden before resetting to the start page,
				// so the reset runs while the menu is already off screen, and not if it was
				// reopened meanwhile.
				await Task.Delay(TimeSpan.FromMilliseconds(150));
				if (!IsShown) _viewModel.Init();
			}
		}
	}
}
