/*
 * Shows a bonus page in a web view loaded from the given URL. It lets the user share the given
 * text through the platform share sheet, using the Share plugin.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Share;
using Plugin.Share.Abstractions;
using Device = Xamarin.Forms.Device;

namespace Taxi.Presentation.WebView {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShareBonusView : ContentView {
        private readonly string _shareText;

        public ShareBonusView(string url, string shareText) {
            InitializeComponent();
            _shareText = shareText;
            ContentWebView.Source = new UrlWebViewSource { Url = url };
        }

        public void OnShareBonusClick(object sender, EventArgs args) {
            // On platforms where sharing is unsupported the click does nothing.
            if (!CrossShare.IsSupported) {
                return;
            }

            CrossShare.Current.Share(new ShareMessage { Text = _shareText }, new ShareOptions());
        }
    }
}
