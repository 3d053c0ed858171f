using System.Linq;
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

        protected override (string Function, string Handler)[] PageFunctions => base.PageFunctions.Append(
            (WhereToWebView.OnFinishAddressSelectedFunction, WhereToWebView.OnFinishAddressSelectedHandlerName)).ToArray();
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
