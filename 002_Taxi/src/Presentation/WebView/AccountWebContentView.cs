/*
 * Sends the Android web view's navigations to payment gateway hosts into custom tabs instead of
 * loading them inline. The constructor attaches the Navigating handler only on Android, and only
 * when custom tabs report a connection. The handler cancels a matching navigation and opens the
 * URL in custom tabs. On success the web view goes back to the base URL; on failure it loads the
 * gateway URL itself. After the first failure, later gateway navigations are no longer
 * intercepted.
 */
using System;
using Taxi.DeviceFeature;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Taxi.Presentation.WebView
{
    public class AccountWebContentView : WebContentView
    {
        private readonly string _baseUrl;
        /// <summary>
        /// Set after the first failed custom tabs open. From then on, gateway URLs load normally
        /// inside the web view.
        /// </summary>
        private bool _customTabsFailedToOpenOnce;
        private const string PaymentGateway1 = "pay.mbnk";
        private const string PaymentGateway2 = "tokly.ipay.ua";

        /// <summary>
        /// Resolved from DependencyService as the global instance, the first time CustomTabs is
        /// read.
        /// </summary>
        private readonly Lazy<ICustomTabs> _customeTabs = new Lazy<ICustomTabs>(
            () => DependencyService.Get<ICustomTabs>(DependencyFetchTarget.GlobalInstance));

        private ICustomTabs CustomTabs => _customeTabs.Value;

        public AccountWebContentView(string url) : base(url)
        {
            _baseUrl = url;
            if (Device.RuntimePlatform == Device.Android && CustomTabs.IsConnected())
            {
                WebView.Navigating += OnAndroidNavigatingEvent;
            }
        }

        private async void OnAndroidNavigatingEvent(object sender, WebNavigatingEventArgs args)
        {
            var destinationUrl = args.Url;
            try
            {
                var host = new Uri(destinationUrl).Host;
                // This is a substring test on the host, so any host containing either gateway
                // string is intercepted.
                if (host.Contains(PaymentGateway1) || host.Contains(PaymentGateway2))
                {
                    if (!_customTabsFailedToOpenOnce)
                    {
                        args.Cancel = true;
                        var result = await CustomTabs.OpenUrl(destinationUrl);
                        // A true result returns the web view to the account URL. A false result
                        // loads the gateway page inline instead.
                        var nextUrl = result ? _baseUrl : destinationUrl;
                        WebView.Source = new UrlWebViewSource {Url = nextUrl};
                        if (!result)
                        {
                            _customTabsFailedToOpenOnce = true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A malformed URL throws from the Uri constructor before Cancel is set, so that
                // navigation continues and only the error is reported.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
        }
    }
}
