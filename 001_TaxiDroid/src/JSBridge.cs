/*
 * Lets JavaScript in a web view call four exported methods, each of which forwards its string
 * argument to the renderer's Xamarin.Forms element on the Android main thread. The renderer is
 * held only weakly, so a call that arrives after the renderer has been collected is dropped
 * without error. The two show methods turn their argument into a boolean before posting, and the
 * pay-window and action calls pass the raw string through.
 */
using System;
using Android.Net;
using Android.Webkit;
using Java.Interop;
using Microsoft.AppCenter.Crashes;
using Plugin.CurrentActivity;
using Taxi.Droid.Control.Renderer.Abstract;
using XView = Xamarin.Forms.View;

namespace Taxi.Droid
{
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Weak so that the bridge does not keep the renderer from being collected; each exported
        /// method checks TryGetTarget before doing anything.
        /// </summary>
        protected readonly WeakReference<HybridWebViewRenderer> _hybridWebViewRenderer;

        protected readonly Android.OS.Handler _handler;

        public JSBridge(HybridWebViewRenderer hybridRenderer)
        {
            _hybridWebViewRenderer = new WeakReference<HybridWebViewRenderer>(hybridRenderer);
            // JavascriptInterface methods are invoked on a web view background thread, so every
            // element call is posted to the main looper where UI work must run.
            _handler = new Android.OS.Handler(Android.OS.Looper.MainLooper);
        }

        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            if (_hybridWebViewRenderer != null && _hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
                _handler.Post(() => { hybridRenderer.Element?.InvokeAction(data); });
        }

        [JavascriptInterface]
        [Export("showTopNativeButtons")]
        public void ShowTopNativeButtons(string data)
        {
            if (_hybridWebViewRenderer != null && _hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                // TryParse leaves param false for null, empty or anything other than
                // "true"/"false" (case-insensitive), so malformed input hides the buttons.
                bool.TryParse(data, out var param);
                _handler.Post(() => { hybridRenderer.Element?.ShowTopNativeButtons(param); });
            }
        }

        [JavascriptInterface]
        [Export("showTopNativeWidgets")]
        public void ShowTopNativeWidgets(string data)
        {
            if (_hybridWebViewRenderer != null && _hybridWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                bool.TryParse(data, out var param);
                _handler.Post(() => { hybridRenderer.Element?.ShowTopNativeWidgets(param); });
            }
        }

        [JavascriptInterface]
        [Export("openPayWndCSharpAction")]
        public void OpenPayWindow(string data)
        {
            // Element is checked again inside the lambda because it may have been detached by the
            // time the posted action runs.
            if (_hybridWebViewRenderer != null && _hybridWebViewRenderer.TryGetTarget(out var renderer)) 
                _handler.Post(() => { renderer?.Element?.OpenPayWindow(data); });
        }

        /// <summary>
        /// Hands the URL to whatever app handles ACTION_VIEW, started from the activity the
        /// current-activity plugin tracks; a parse failure or a missing handler is reported to App
        /// Center instead of propagating.
        /// </summary>
        protected void OpenSystemBrowser(string url)
        {
            try
            {
                var uri = Android.Net.Uri.Parse(url);
                var browserIntent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                browserIntent.SetData(uri);

                Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(browserIntent);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
        }
    }
}
