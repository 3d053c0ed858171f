using Android.Content;
using Android.Webkit;
using Java.Interop;
using Taxi.Controls;
using Taxi.Controls.Abstract;
using Taxi.Droid.Control.Renderer.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(WhereToWebView), typeof(Taxi.Droid.Control.Renderer.WhereToWebViewRenderer))]

namespace Taxi.Droid.Control.Renderer
{
    /// <summary>
    /// The where-to page's web view: the HybridWebView bridge plus the page's destination handler.
    /// </summary>
    public class WhereToWebViewRenderer : HybridWebViewRenderer
    {
        public WhereToWebViewRenderer(Context context) : base(context)
        {
        }

        protected override JSBridge CreateBridge() => new WhereToJSBridge(this);

        protected override void OnElementChanged(ElementChangedEventArgs<HybridWebView> e)
        {
            if (e.OldElement != null)
            {
                e.OldElement.LoadingFinished -= OnLoadingFinished;
            }

            if (e.NewElement != null)
            {
                e.NewElement.LoadingFinished += OnLoadingFinished;
            }

            base.OnElementChanged(e);
        }

        // The page's destination function hands its argument to the bridge's export of the same name.
        private void OnLoadingFinished(object sender, WebNavigatedEventArgs e) => Control.EvaluateJavascript(
            $"{WhereToWebView.OnFinishAddressSelectedFunction} {{ {JavascriptInterfaceName}.{WhereToWebView.OnFinishAddressSelectedHandlerName}(data); }}", null);
    }

    public class WhereToJSBridge : JSBridge
    {
        public WhereToJSBridge(HybridWebViewRenderer hybridRenderer) : base(hybridRenderer)
        {
        }

        [JavascriptInterface]
        [Export(WhereToWebView.OnFinishAddressSelectedHandlerName)]
        public void OnFinishAddressSelected(string data)
        {
            if (_hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
                _handler.Post(() => { (hybridRenderer.Element as WhereToWebView)?.InvokeOnFinishAddressSelected(data); });
        }
    }
}
