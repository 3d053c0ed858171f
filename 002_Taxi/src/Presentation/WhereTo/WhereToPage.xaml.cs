/*
 * Shows a web page for choosing a destination and raises FinishPointSelected with the result. The
 * page URL is built from the given path. The web view's finish-address callback delivers a
 * semicolon-separated string, which is turned into a SearchPoint. Pressing back raises the same
 * event with FinishPoint left null, so subscribers get one event type for both outcomes. The page
 * slides in from the right.
 */
using System;
using FormsControls.Base;
using JetBrains.Annotations;
using Taxi.Model;
using Taxi.Networking;
using Taxi.Utilities;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.WhereTo
{
    public partial class WhereToPage : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Set on the first back press and never cleared here, so repeated back presses raise the
        /// event once. Address selections are not affected by this flag.
        /// </summary>
        private bool _navigationRequested;

        private readonly WebViewUriBuilder _webViewUriBuilder;

        public event EventHandler<FinishAddressSelectedEventArgs> FinishPointSelected;

        public class FinishAddressSelectedEventArgs : EventArgs
        {
            [CanBeNull]
            public IPointOfInterest FinishPoint { get; set; }
        }

        public WhereToPage(string urlPath, WebViewUriBuilder webViewUriBuilder = default)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
            HeaderControl.Title = Resx.AppResources.WhereTo;
            // A default builder is created when none is passed in.
            _webViewUriBuilder = webViewUriBuilder ?? new WebViewUriBuilder();
            LocalWebView.Uri = _webViewUriBuilder.GetWhereToUrl(urlPath).AbsoluteUri;
            LocalWebView.RegisterOnFinishAddressSelected(finishAddress =>
            {
                // Latitude and longitude must be the first two parts; an optional third part
                // becomes the trimmed name. For example, "50.4;30.5; Station" gives the name
                // "Station", and "50.4;30.5" gives an empty name.
                var addressParts = finishAddress.Split(';');
                var title = addressParts.Length > 2
                    ? addressParts[2]
                    : "";
                var finishPoint = new SearchPoint
                {
                    Latitude = addressParts[0],
                    Longitude = addressParts[1],
                    Name = title.Trim()
                };
                FinishPointSelected?.Invoke(this, new FinishAddressSelectedEventArgs() {FinishPoint = finishPoint});
            });
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.IsMainpage = false;
        }

        public void OnBackButtonClicked(object sender, EventArgs args)
        {
            if (_navigationRequested)
            {
                return;
            }
            
            _navigationRequested = true;
            // FinishPoint stays null here, which tells subscribers that no address was chosen.
            FinishPointSelected?.Invoke(this, new FinishAddressSelectedEventArgs());
        }

        public void OnAnimationStarted(bool isPopAnimation)
        {
            
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
            
        }

        /// <summary>
        /// Each read returns a new animation object: a short slide from the right.
        /// </summary>
        public IPageAnimation PageAnimation => new SlidePageAnimation
        {
            Duration = AnimationDuration.Short,
            Subtype = AnimationSubtype.FromRight
        };
    }
}
