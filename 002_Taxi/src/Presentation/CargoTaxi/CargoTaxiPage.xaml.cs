/*
 * Shows a web view whose address is built from a URL path and a geolocator position, under a
 * header titled from localized resources, with the navigation bar hidden. Each time the page
 * appears it clears a flag on App and records an analytics event. The back button pops the page
 * once, and the page slides in from the bottom.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Geolocator.Abstractions;
using Taxi.Networking;
using Taxi.DeviceFeature;
using Taxi.Controls;
using FormsControls.Base;

namespace Taxi.Presentation.CargoTaxi
{
    public partial class CargoTaxiPage : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Set on the first back click so that repeated taps before the pop completes can't pop
        /// further pages; it is never reset.
        /// </summary>
        bool _navigationRequested;

        private readonly WebViewUriBuilder _uriBuilder;
        private readonly IAnalytics _analytics;

        public CargoTaxiPage(string urlPath, Position position)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            HeaderControl.Title = Resx.AppResources.CargoTaxi;

            _uriBuilder = new WebViewUriBuilder();
            _analytics = DependencyService.Get<IAnalytics>();

            var uri = _uriBuilder.GetCargoTaxiUrl(urlPath, position);
            LocalWebView.Uri = uri.ToString();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.IsMainpage = false;

            _analytics.TrackEvent("pc2joq");
        }

        public async void OnBackButtonClicked(object sender, EventArgs args)
        {
            if (!_navigationRequested)
            {
                _navigationRequested = true;
                await Navigation.PopAsync();
            }
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        } 

        public IPageAnimation PageAnimation
        {
            get
            {
                // Each read of this property builds a new animation object.
                var animation = new SlidePageAnimation();
                animation.Duration = AnimationDuration.Medium;
                animation.Subtype = AnimationSubtype.FromBottom;

                return animation;
            }
        }
    }
}
