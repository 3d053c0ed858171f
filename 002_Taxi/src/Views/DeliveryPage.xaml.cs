/*
 * Hosts a delivery web app in a WebView and acts as its native bridge. The start URL is built from
 * the session domain, the city's delivery URL, the user cookie, coordinates and an optional
 * restaurant deep link. The web content calls registered callbacks to ask for the device token,
 * the user position, the back-button style or a payment page, and the page answers by evaluating
 * scripts. OnAppearing creates the cancellation source that position lookups use, and
 * OnDisappearing cancels it. Hardware back presses go to the web content instead of popping the
 * page.
 */
using Core;
using FormsControls.Base;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Globalization;
using System.Threading;
using Taxi.Controls;
using Taxi.DataAccess;
using Taxi.DeviceFeature;
using Taxi.Helpers;
using Taxi.Model;
using Taxi.Networking;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Views
{
    public partial class DeliveryPage : ContentPage, IAnimationPage, IAppLifecycleAwarePage
    {
        readonly UserDataManager _dataManager;
        readonly TaxiSession _session;
        readonly SettingsManager _settings;
        readonly IGeolocator _locator;
        readonly IAnalytics _analytics;
        readonly TaxiNavigationStack _navigator;

        /// <summary>
        /// Recreated on each OnAppearing and cancelled on OnDisappearing, so a position lookup
        /// still pending when the page hides is cancelled.
        /// </summary>
        CancellationTokenSource _cts;
        /// <summary>
        /// Blocks repeated pay requests while a payment page is open; it is reset only after
        /// ShowPaymentPageAsync returns.
        /// </summary>
        bool _canNavigate = true;

        public DeliveryPage(object deeplink = null)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Setup
            _session = Singletone<TaxiSession>.Instance;
            _settings = SettingsManager.Instance;
            _dataManager = Singletone<UserDataManager>.Instance;
            _analytics = DependencyService.Get<IAnalytics>();
            _navigator = Singletone<TaxiNavigationStack>.Instance;

            // Locator
            _locator = CrossGeolocator.Current;
            _locator.DesiredAccuracy = 25;

            // Title
            HeaderControl.Title = _session.CurrentCity.DeliveryTitle;

            // Uri
            WebView.Uri = GetDeliveryUri(deeplink).AbsoluteUri;

            // Callbacks
            WebView.RegisterShowBackButtonAction(OnBackButtonVisibilityChanged);
            // The web content invokes these callbacks, and each one replies through
            // EvaluateJavaScript rather than a return value.
            WebView.RegisterGetDeviceToken(OnGetDeviceToken);
            WebView.RegisterGetUserPosition(OnGetUserPoisition);
            WebView.RegisterOpenPayWindowAction(OnOpenPayWindow);

            // Android height fix
            if (Device.RuntimePlatform == Device.Android)
            {
                // Both the container and the WebView resize events recompute the height, so the
                // WebView follows changes in header height and padding.
                Stack.SizeChanged += (sender, e) => CorrectWebViewHeight();
                WebView.SizeChanged += (sender, e) => CorrectWebViewHeight();
            }

            // Flag
            App.DeliveryPageVisited = true;
        }

        #region Overrided

        protected override void OnAppearing()
        {
            base.OnAppearing();

            App.SetLightBarTextColor();
            App.IsMainpage = false;

            // CTS
            _cts = new CancellationTokenSource();

            // Analytics
            _analytics.TrackEvent("470dgf");

            // Can replace the URL the constructor set when the session holds a delivery or
            // restaurant link.
            CheckIfLaunchedFromDeepLink();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _cts?.Cancel(false);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true consumes the hardware back press, so the web content decides what
            // back means.
            WebView.EvaluateJavaScript(Scripts.BackButtonClicked());

            return true;
        }
        #endregion

        #region Events Handlers
        void OnBackButtonVisibilityChanged(bool visible)
        {
            // Visible means the web content can go back, which shows an arrow; otherwise the
            // header offers Close.
            HeaderControl.BackButtonStyle = visible ? BackButtonStyle.Back : BackButtonStyle.Close;
        }

        void OnNavigationHeaderBackButtonClicked(object sender, EventArgs args)
        {
            WebView.EvaluateJavaScript(Scripts.BackButtonClicked());
        }

        void OnNavigationHeaderCrossButtonClicked(object sender, EventArgs args)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
				await Navigation.PopAsync();
            });
        }
        #endregion

        #region Helpers
        void CheckIfLaunchedFromDeepLink()
        {
            var deepLink = _session.DeepLink;

            if (deepLink is DeliveryDeepLink || deepLink is RestaurantUniversalLink)
            {
                WebView.Uri = GetDeliveryUri(deepLink).AbsoluteUri;
            }

            // Runs for every link type, so deep links meant for other pages are also cleared here.
            _session.InvalidateDeepLink();
        }

        Uri GetDeliveryUri(object deeplink = null)
        {
            var position = _settings.CurrentPosition;

            // A missing stored position becomes 0, which feeds the fallback below.
            double latitude = position?.Latitude ?? 0;
            double longitude = position?.Longitude ?? 0;

            // The city-centre fallback applies only when geolocation is off and either coordinate
            // is about zero. For example, a stored (0, 30.3) with geolocation off becomes the city
            // centre, while with geolocation on zeros are sent as they are.
            if (!_locator.IsGeolocationEnabled)
            {
                if ((latitude.AboutEqual(0)) || (longitude.AboutEqual(0)))
                {
                    var city = _session.CurrentCity;

                    latitude = city.CenterLatitude;
                    longitude = city.CenterLongitude;
                }
            }

            // The as-casts yield null for other types, so at most one of the two values is set.
            string restaurantId = (deeplink as DeliveryDeepLink)?.RestaurantId;
            string restaurantLink = (deeplink as RestaurantUniversalLink)?.RestaurantUrl;

            return TaxiQueryBuilder.GetDeliveryUri(_session.Domain, _session.CurrentCity.DeliveryUrl, _dataManager.Cookie,
                                                   latitude.DoubleToString(), longitude.DoubleToString(),
                                                   restaurantId, restaurantLink);
        }

        void OnGetDeviceToken()
        {
            var deviceToken = Singletone<UserDataManager>.Instance.DeviceToken;

            WebView.EvaluateJavaScript(Scripts.ReturnDeviceToken(deviceToken));
        }

        async void OnGetUserPoisition()
        {
            try
            {
                // Uses a 2-second timeout and the page's token, and asks for no heading.
                var position = await _locator.GetPositionAsync(TimeSpan.FromSeconds(2), _cts.Token, false);

                // Invariant culture keeps a dot decimal separator whatever the device locale is.
                var latitude = position.Latitude.ToString(CultureInfo.InvariantCulture);
                var longitude = position.Longitude.ToString(CultureInfo.InvariantCulture);

                WebView.EvaluateJavaScript(Scripts.ReturnUserPosition(latitude, longitude));
            }
            catch (Exception)
            {
                // Any failure, including a timeout or a cancellation, still answers the web side,
                // with "0.0" coordinates.
                WebView.EvaluateJavaScript(Scripts.ReturnUserPosition("0.0", "0.0"));
            }
        }

        async void OnOpenPayWindow(string url)
        {
            if (_canNavigate)
            {
                _canNavigate = false;

                await _navigator.ShowPaymentPageAsync(url);

                // Tells the web content the payment flow ended once the awaited call returns.
                WebView.EvaluateJavaScript(Scripts.PayWindowClosed());

                _canNavigate = true;
            }
        }

        void CorrectWebViewHeight()
        {
            // Available height is the stack height minus its vertical padding minus the header;
            // for example 800 - 20 - 0 - 60 = 720.
            var height = Stack.Height - Stack.Padding.Top - Stack.Padding.Bottom - HeaderControl.Height;

            // Comparing as ints ignores fractional differences, so HeightRequest is not reset for
            // sub-unit changes.
            if ((int)WebView.Height != (int)height)
            {
                WebView.HeightRequest = height;
            }
        }
        #endregion

        #region IAnimationPage implementation

        /// <summary>
        /// Returns a new bottom slide animation on each read.
        /// </summary>
        public IPageAnimation PageAnimation => new SlidePageAnimation
        {
            Duration = AnimationDuration.Medium,
            Subtype = AnimationSubtype.FromBottom
        };

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        #endregion

        #region IAppLifecycleAwarePage implementation

        public void OnAppResume()
        {
            // On iOS, resuming also rechecks for a deep link, because the deep link check
            // otherwise runs only in OnAppearing.
            WebView.EvaluateJavaScript(Scripts.Awaken());

            if (Device.RuntimePlatform == Device.iOS)
                CheckIfLaunchedFromDeepLink();
        }

        public void OnAppSleep()
        {

        }
        #endregion
    }
}
