/*
 * Shows a web page full-screen under a custom header, with a progress indicator standing in for
 * the web view while each load runs. On iOS, a loaded URL containing the payment host is handed to
 * the external browser, and the view is pointed back to the starting address. A flag also makes
 * OnAppearing reload that address when the page shows again. Any action the web content raises
 * pops the page. On Android the page keeps the view scrolled and starts resize assistance.
 */
using System;
using System.Threading.Tasks;
using FormsControls.Base;
using Plugin.Share;
using Plugin.Share.Abstractions;
using Taxi.DeviceFeature;
using Taxi.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HybridWebPage : ContentPage, IAnimationPage
    {
        /// <summary>
        /// Set only after the iOS payment hand-off, and nothing here clears it, so from then on
        /// every appearance resets the view to _originUrl.
        /// </summary>
        bool _needReloadOnAppearing = false;
        string _originUrl;
        private readonly TaxiNavigationStack _navigator;

        public HybridWebPage(string uri, string title)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            HeaderControl.Title = title;
            _navigator = Core.Singletone<TaxiNavigationStack>.Instance;
            _originUrl = uri;
            LocalView.Uri = uri;
            // The data passed with the action is ignored: any call simply pops the page.
            LocalView.RegisterAction(HandleAction);

            LocalView.LoadingStarted += (sender, e) =>
            {
                ProgressIndicator.IsVisible = true;
                LocalView.IsVisible = false;
            };
            LocalView.LoadingFinished += async (object sender, WebNavigatedEventArgs e) =>
            {
                if (e.Url.Contains("www.liqpay.ua") && Device.RuntimePlatform == Device.iOS)
                {
                    var options = new BrowserOptions
                    {
                        SafariBarTintColor = new ShareColor(255, 255, 255)
                    };
                    LocalView.OpenInBrowser(e.Url, options);
                    // After two seconds the embedded view is pointed back at the constructor's
                    // uri, so it no longer shows the payment page.
                    await Task.Delay(TimeSpan.FromSeconds(2));
                    LocalView.Uri = uri;
                    _needReloadOnAppearing = true;
                }
                ProgressIndicator.IsVisible = false;
                LocalView.IsVisible = true;
            };
            if (Device.RuntimePlatform == Device.Android)
                ScrollView.SizeChanged += async (sender, e) => await ScrollView.ScrollToAsync(0, LocalView.Height/4+20, true);
        }
        private void HandleAction(string data)
        {
           // Runs the pop through BeginInvokeOnMainThread, because navigation has to happen on the
           // UI thread.
           Device.BeginInvokeOnMainThread(async () => await Navigation.PopAsync());
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.IsMainpage = false;

            if (_needReloadOnAppearing)
            {
                LocalView.Uri = _originUrl;
            }
            if (Device.RuntimePlatform == Device.Android)
            {
                // The service is resolved on every appearance. DependencyService.Get returns null
                // when no IResizeAssist implementation is registered.
                DependencyService.Get<IResizeAssist>().StartResizeAssist();
            }
        }

        async void BackButtonClicked(object sender, EventArgs e)
        {
            await Navigation.PopAsync(true);
        }
        public IPageAnimation PageAnimation => new SlidePageAnimation { Duration = AnimationDuration.Short, Subtype = AnimationSubtype.FromBottom };

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }
        public void OnAnimationStarted(bool isPopAnimation)
        {
        }
    }
}
