using System;
using System.Linq;
using Android.Content;
using Android.Webkit;
using Java.Interop;
using Taxi.Controls;
using Taxi.Controls.Abstract;
using Taxi.Droid.Control.Renderer.Abstract;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(DeliveryWebView), typeof(Taxi.Droid.Control.Renderer.DeliveryWebViewRenderer))]

namespace Taxi.Droid.Control.Renderer
{
    /// <summary>
    /// A HybridWebViewRenderer whose page script also reaches the delivery handlers of a DeliveryWebView.
    /// </summary>
    public class DeliveryWebViewRenderer : HybridWebViewRenderer
    {
        public DeliveryWebViewRenderer(Context context) : base(context)
        {
        }

        protected override JSBridge CreateBridge() => new DeliveryJSBridge(this);

        protected override (string Function, string Handler)[] PageFunctions => base.PageFunctions.Concat(new[]
        {
            (DeliveryWebView.GetDeviceTokenFunction, DeliveryWebView.GetDeviceTokenHandlerName),
            (DeliveryWebView.GetUserPositionFunction, DeliveryWebView.GetUserPositionHandlerName),
            (DeliveryWebView.ShowBackButtonFunction, DeliveryWebView.ShowBackButtonHandlerName),
            (DeliveryWebView.OpenSystemBrowserFunction, DeliveryWebView.OpenSystemBrowserHandlerName)
        }).ToArray();
    }

    /// <summary>
    /// The delivery page's exports, queued onto the main looper like those of JSBridge.
    /// </summary>
    public class DeliveryJSBridge : JSBridge
    {
        public DeliveryJSBridge(HybridWebViewRenderer renderer) : base(renderer)
        {
        }

        [JavascriptInterface]
        [Export(DeliveryWebView.GetDeviceTokenHandlerName)]
        public void GetDeviceToken(string data) => Post(view => view.InvokeGetDeviceToken());

        [JavascriptInterface]
        [Export(DeliveryWebView.GetUserPositionHandlerName)]
        public void GetUserPosition(string data) => Post(view => view.InvokeGetUserPosition());

        [JavascriptInterface]
        [Export(DeliveryWebView.ShowBackButtonHandlerName)]
        public void ShowBackButton(string data)
        {
            // As in JSBridge, text other than "true" or "false" counts as false.
            bool.TryParse(data, out var show);
            Post(view => view.InvokeShowBackButton(show));
        }

        [JavascriptInterface]
        [Export(DeliveryWebView.OpenSystemBrowserHandlerName)]
        public void OpenInSystemBrowser(string data) => _handler.Post(() => OpenSystemBrowser(data));

        private void Post(Action<DeliveryWebView> action)
        {
            if (_hybridWebViewRenderer.TryGetTarget(out var renderer))
            {
                _handler.Post(() =>
                {
                    if (renderer.Element is DeliveryWebView view)
                    {
                        action(view);
                    }
                });
            }
        }
    }
}
