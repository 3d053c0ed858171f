/*
 * Wraps a web view that loads the URL passed to its constructor and exposes that inner WebView so
 * callers can reach it directly.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.WebView {
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class WebContentView : ContentView, IDisposable {
        public Xamarin.Forms.WebView WebView => ContentWebView;

        public WebContentView(string url) {
            InitializeComponent();

            ContentWebView.Source = new UrlWebViewSource { Url = url };
        }

        /// <summary>
        /// Present to satisfy IDisposable; it releases nothing.
        /// </summary>
        public void Dispose()
        {
            
        }
    }
}
