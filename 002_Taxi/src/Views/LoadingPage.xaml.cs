/*
 * Hides the navigation bar on this loading page and gives it no push animation. Each time the page
 * appears, it rewrites shared entries in Application.Current.Resources for margins, paddings and
 * button font size, choosing values by platform, safe area, device model and screen width. It then
 * hands control to the view model. On disappearing, the view model is notified before the base
 * page.
 */
using System;
using FormsControls.Base;
using Taxi.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Taxi.DeviceFeature;
using Plugin.Connectivity;

namespace Taxi.Views
{
    public partial class LoadingPage : AnimationPage
    {
        #region Fields
        private readonly IScreenInfo _screenInfo;
        private readonly LoadingPageViewModel _viewModel;
        #endregion

        #region Constructors
        public LoadingPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            PageAnimation = new PushPageAnimation
            {
                Type = AnimationType.Empty
            };

            // Resolved once here. It is used later without a null check, unlike the device info
            // provider, so an IScreenInfo registration is required.
            _screenInfo = DependencyService.Get<IScreenInfo>();
            BindingContext = _viewModel = new LoadingPageViewModel();
        }
        #endregion

        #region Content Page
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Resources are rewritten on every appearance, before the view model's appearing logic
            // runs.
            SetupAppDynamicStyles();
            _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // Teardown mirrors OnAppearing: the view model goes first, then the base page.
            _viewModel.OnDisappearing();
            base.OnDisappearing();
        }
        #endregion

        #region Private methods

        private void SetupAppDynamicStyles()
        {
            var currentResources = Application.Current.Resources;
            // These three keys get their defaults first, so branches that set only the header keys
            // still leave them defined. Only the small-screen branch overrides them.
            currentResources["ScreenMargin"] = currentResources["DefaultScreenMargin"];
            currentResources["TabsPadding"] = currentResources["DefaultTabsPadding"];
            currentResources["AppButtonFontSize"] = currentResources["AppButtonDefaultFontSize"];
            // On iOS, a top safe-area inset of 44 selects the IphoneX values, while an inset of 20
            // falls through to the checks below.
            if ((Device.RuntimePlatform == Device.iOS) && (_screenInfo.GetSafeAreas().Top > 20))
            {
                currentResources["NavigationHeaderPadding"] = currentResources["IphoneXNavigationHeaderPadding"];
                currentResources["HeaderViewMargin"] = currentResources["IphoneXHeaderViewMargin"];
            }
            else
            {
                var deviceInfoProvider = DependencyService.Get<IDeviceInfoProvider>();
                // If no provider is registered, the null-conditional yields null, which fails the
                // match and falls through to the width check.
                if (deviceInfoProvider?.GetModelName() == "PH-1")
                {
                    currentResources["NavigationHeaderPadding"] = currentResources["EssentialPhoneNavigationHeaderPadding"];
                    currentResources["HeaderViewMargin"] = currentResources["EssentialPhoneHeaderViewMargin"];
                }
                else
                {
                    var srceenSize = _screenInfo.GetSrceenSize();
                    // A width of 320 selects all five Small values, while 375 changes only the two
                    // header keys to their defaults.
                    if (srceenSize.Width <= 320)
                    {
                        currentResources["NavigationHeaderPadding"] = currentResources["SmallNavigationHeaderPadding"];
                        currentResources["HeaderViewMargin"] = currentResources["SmallHeaderViewMargin"];
                        currentResources["ScreenMargin"] = currentResources["SmallScreenMargin"];
                        currentResources["TabsPadding"] = currentResources["SmallScreenTabsPadding"];
                        currentResources["AppButtonFontSize"] = currentResources["AppButtonSmallFontSize"];
                    }
                    else
                    {
                        currentResources["NavigationHeaderPadding"] = currentResources["DefaultNavigationHeaderPadding"];
                        currentResources["HeaderViewMargin"] = currentResources["DefaultHeaderViewMargin"];
                    }
                }
            }
        }
        #endregion
    }
}
