/*
 * A web view element that holds no web logic itself: shared code asks for script evaluation,
 * opening a URL in a browser or reloading by raising events, and whatever subscribes to them does
 * the work. The other direction runs through methods that forward to callbacks shared code
 * registered, and through loading events raised by OnStartLoading and OnLoadingFinished. Each
 * callback slot holds a single delegate, so registering again replaces the previous one, and calls
 * made before registration do nothing.
 */
namespace Taxi.Controls.Abstract
{
    using System;
    using Plugin.Share.Abstractions;
    using Xamarin.Forms;

    public class HybridWebView : View
    {
        public static readonly BindableProperty UriProperty = BindableProperty.Create(
                                                                                        nameof(Uri),
                                                                                        typeof(string),
                                                                                        typeof(HybridWebView),
                                                                                        null);
        public static readonly BindableProperty RestrictScrollOnKeyboardAppearingProperty = BindableProperty.Create(
                                                                                                                    nameof(RestrictScrollOnKeyboardAppearing),
                                                                                                                    typeof(bool),
                                                                                                                    typeof(HybridWebView),
                                                                                                                    false);
        /// <summary>
        /// The function header contains the handler name, so the two constants must be changed
        /// together.
        /// </summary>
        public const string OpenPayWindowHandlerName = "openPayWndCSharpAction";
        public const string OpenPayWindowFunction = "function openPayWndCSharpAction(data)";

        private Action<string> _action;
        private Action<bool> _showTopNativeButtons;
        private Action<bool> _showTopNativeWidgets;
        private Action<string> _openPayWindow;

        /// <summary>
        /// A public field rather than a registered callback, so any caller can assign or invoke it
        /// directly.
        /// </summary>
        public Action<bool> AllowJavaScript;

        public event EventHandler<JavaScriptEventArgs> EvaluateScriptEvent;
        public event EventHandler<OpenInBrowserArgs> OpenInBrowserEvent;
        public event EventHandler<EventArgs> ReloadEvent;

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set
            {
                // Ordinal comparison, so URIs differing only in case count as different.
                if (string.Equals(Uri, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(UriProperty, value);
                OnPropertyChanged();
            }
        }

        public bool RestrictScrollOnKeyboardAppearing
        {
            get => (bool)GetValue(RestrictScrollOnKeyboardAppearingProperty);
            set
            {
                if (RestrictScrollOnKeyboardAppearing == value)
                {
                    return;
                }

                SetValue(RestrictScrollOnKeyboardAppearingProperty, value);
                OnPropertyChanged();
            }
        }

        public void RegisterAction(Action<string> callback) => _action = callback;

        public void RegisterTopNativeButtonsVisibilityCallback(Action<bool> callback) => _showTopNativeButtons = callback;

        public void RegisterTopNativeWidgetsVisibilityCallback(Action<bool> callback) => _showTopNativeWidgets = callback;

        public void RegisterOpenPayWindowAction(Action<string> action) => _openPayWindow = action;

        /// <summary>
        /// Forwards a pay-window URL to the callback from RegisterOpenPayWindowAction; does nothing
        /// if none is set.
        /// </summary>
        public void OpenPayWindow(string url) => _openPayWindow?.Invoke(url);

        /// <summary>
        /// Clears only the general action; the other callbacks and all event subscribers stay in
        /// place, and afterwards InvokeAction does nothing.
        /// </summary>
        public void Cleanup() => _action = null;

        public void InvokeAction(string data)
        {
            // A null payload is dropped even when an action is registered.
            if (_action == null || data == null)
            {
                return;
            }

            _action.Invoke(data);
        }

        public void ShowTopNativeButtons(bool show) => _showTopNativeButtons?.Invoke(show);
        public void ShowTopNativeWidgets(bool show) => _showTopNativeWidgets?.Invoke(show);

        public event EventHandler<WebNavigatedEventArgs> LoadingStarted;
        
        public void OnStartLoading(WebNavigatedEventArgs args)
        {
            LoadingStarted?.Invoke(this, args);
        }

        public event EventHandler<WebNavigatedEventArgs> LoadingFinished;

        public void OnLoadingFinished(WebNavigatedEventArgs args)
        {
            LoadingFinished?.Invoke(this, args);
        }

        /// <summary>
        /// Options may be null; OpenInBrowserArgs stores it as given.
        /// </summary>
        public void OpenInBrowser(string url, BrowserOptions options)
        {
            OpenInBrowserEvent?.Invoke(this, new OpenInBrowserArgs(url, options));
        }

        /// <summary>
        /// With no subscriber the script is silently dropped; no result comes back to the caller.
        /// </summary>
        public void EvaluateJavaScript(string script)
        {
            EvaluateScriptEvent?.Invoke(this, new JavaScriptEventArgs { Script = script });
        }

        public void Reload()
        {
            ReloadEvent?.Invoke(this, new EventArgs());
        }
    }
}
