using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Webkit;
using Taxi.Controls.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using WebView = Android.Webkit.WebView;

[assembly: ExportRenderer(typeof(HybridWebView), typeof(Taxi.Droid.Control.Renderer.Abstract.HybridWebViewRenderer))]

namespace Taxi.Droid.Control.Renderer.Abstract
{
    /// <summary>
    /// Shows a HybridWebView as a native web view: loads its Uri, hands the page's script a
    /// JSBridge, runs the scripts the element asks for and reports loading to it.
    /// </summary>
    public class HybridWebViewRenderer : ViewRenderer<HybridWebView, WebView>
    {
        public const string JavascriptInterfaceName = "jsBridge";

        public HybridWebViewRenderer(Context context) : base(context)
        {
        }

        protected virtual JSBridge CreateBridge() => new JSBridge(this);

        // The page's functions that hand their argument to the bridge's export of the same name.
        protected virtual (string Function, string Handler)[] PageFunctions =>
            new[] { (HybridWebView.OpenPayWindowFunction, HybridWebView.OpenPayWindowHandlerName) };

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                e.OldElement.EvaluateScriptEvent -= OnEvaluateScript;
                e.OldElement.ReloadEvent -= OnReload;
                e.OldElement.OpenInBrowserEvent -= OnOpenInBrowser;
                e.OldElement.AllowJavaScript = null;
                e.OldElement.Cleanup();
            }

            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                var webView = new WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                webView.Settings.DomStorageEnabled = true;
                webView.SetWebViewClient(new HybridWebViewClient(this));
                webView.AddJavascriptInterface(CreateBridge(), JavascriptInterfaceName);
                SetNativeControl(webView);
            }

            e.NewElement.EvaluateScriptEvent += OnEvaluateScript;
            e.NewElement.ReloadEvent += OnReload;
            e.NewElement.OpenInBrowserEvent += OnOpenInBrowser;
            e.NewElement.AllowJavaScript = allow => Control.Settings.JavaScriptEnabled = allow;
            LoadUri();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == HybridWebView.UriProperty.PropertyName)
            {
                LoadUri();
            }
        }

        private void LoadUri()
        {
            if (!string.IsNullOrEmpty(Element.Uri))
            {
                Control.LoadUrl(Element.Uri);
            }
        }

        private void OnEvaluateScript(object sender, JavaScriptEventArgs e) => Control.EvaluateJavascript(e.Script, null);

        private void OnReload(object sender, System.EventArgs e) => Control.Reload();

        private void OnOpenInBrowser(object sender, OpenInBrowserArgs e) =>
            Context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(e.Url)));

        private class HybridWebViewClient : WebViewClient
        {
            private readonly HybridWebViewRenderer _renderer;

            public HybridWebViewClient(HybridWebViewRenderer renderer)
            {
                _renderer = renderer;
            }

            public override void OnPageStarted(WebView view, string url, Bitmap favicon)
            {
                _renderer.Element?.OnStartLoading(Navigated(url, WebNavigationResult.Success));
            }

            public override void OnPageFinished(WebView view, string url)
            {
                view.EvaluateJavascript(string.Concat(_renderer.PageFunctions.Select(f => $"{f.Function} {{ {JavascriptInterfaceName}.{f.Handler}(data); }} ")), null);
                _renderer.Element?.OnLoadingFinished(Navigated(url, WebNavigationResult.Success));
            }

            public override void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
            {
                _renderer.Element?.OnLoadingFinished(Navigated(request.Url.ToString(), WebNavigationResult.Failure));
            }

            private static WebNavigatedEventArgs Navigated(string url, WebNavigationResult result) =>
                new WebNavigatedEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url, result);
        }
    }
}
