// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init/SetFlags, FormsAppCompatActivity, ViewRenderer, the WebView renderer and a headless platform whose main thread is the main looper.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Phone;
using Xamarin.Forms.Internals;

[assembly: Xamarin.Forms.ExportRenderer(typeof(Xamarin.Forms.WebView), typeof(Xamarin.Forms.Platform.Android.WebViewRenderer))]

namespace Xamarin.Forms
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }

    public static class Forms
    {
        private static readonly object DialogSubscriber = new object();
        private static bool _flagsSet;

        public static bool IsInitialized { get; private set; }

        public static Context Context { get; private set; }

        public static void SetFlags(params string[] flags)
        {
            if (_flagsSet)
            {
                return;
            }

            if (IsInitialized)
            {
                throw new InvalidOperationException("SetFlags must be called before Init");
            }

            Device.SetFlags(flags);
            _flagsSet = true;
        }

        public static void Init(Context activity, Bundle bundle)
        {
            Context = activity ?? throw new ArgumentNullException(nameof(activity));
            foreach (var name in activity.GetType().Assembly.GetReferencedAssemblies())
            {
                try
                {
                    Assembly.Load(name);
                }
                catch (IOException)
                {
                }
            }

            Device.PlatformServices = new PhonePlatformServices();
            Device.Info = new PhoneDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            Ticker.SetDefault(null);
            DependencyService.Register<ISystemResourcesProvider, SystemResources>();
            Registrar.RegisterAll(new[] { typeof(ExportRendererAttribute), typeof(ExportFontAttribute) });
            SubscribeDialogs();
            IsInitialized = true;
        }

        // Page.DisplayAlert/DisplayActionSheet/DisplayPromptAsync send these signals for the platform to show a dialog and set the result.
        private static void SubscribeDialogs()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(DialogSubscriber, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(DialogSubscriber, Page.ActionSheetSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(DialogSubscriber, Page.PromptSignalName);
            MessagingCenter.Subscribe<Page, AlertArguments>(DialogSubscriber, Page.AlertSignalName, (page, a) =>
                Launcher.Current.Screen.ShowDialog(new Dialog("Alert", a.Title, a.Message, new[] { a.Accept, a.Cancel },
                    answer => a.SetResult(a.Accept != null && answer == a.Accept), () => a.SetResult(false))));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(DialogSubscriber, Page.ActionSheetSignalName, (page, a) =>
                Launcher.Current.Screen.ShowDialog(new Dialog("Action sheet", a.Title, null, (a.Buttons ?? Enumerable.Empty<string>()).Append(a.Destruction).Append(a.Cancel),
                    a.SetResult, () => a.SetResult(a.Cancel))));
            MessagingCenter.Subscribe<Page, PromptArguments>(DialogSubscriber, Page.PromptSignalName, (page, a) =>
                Launcher.Current.Screen.ShowDialog(new Dialog("Prompt", a.Title, a.Message, new[] { a.Accept, a.Cancel },
                    answer => a.SetResult(answer == a.Cancel ? null : answer == a.Accept ? a.InitialValue ?? "" : a.MaxLength > 0 && answer.Length > a.MaxLength ? answer.Substring(0, a.MaxLength) : answer),
                    () => a.SetResult(null)) { Input = a.InitialValue, Placeholder = a.Placeholder }));
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }

        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        VisualElement Element { get; }

        global::Android.Views.View View { get; }

        void SetElement(VisualElement element);
    }

    public class ViewRenderer<TView, TNativeView> : global::Android.Views.View, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        public ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        global::Android.Views.View IVisualElementRenderer.View => Control;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null)
            {
                old.PropertyChanged -= OnPropertyChanged;
            }

            Element = (TView)element;
            if (Element != null)
            {
                Element.PropertyChanged += OnPropertyChanged;
            }

            OnElementChanged(new ElementChangedEventArgs<TView>(old, Element));
        }

        protected void SetNativeControl(TNativeView control) => Control = control;

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Element != null)
                {
                    Element.PropertyChanged -= OnPropertyChanged;
                }

                Control?.Dispose();
            }

            base.Dispose(disposing);
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);
    }

    // The platform's renderer of a Forms WebView: a native web view that loads the element's URL and tells the element of each navigation.
    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
            {
                return;
            }

            if (Control == null)
            {
                var webView = new global::Android.Webkit.WebView(Context);
                webView.Settings.JavaScriptEnabled = true;
                webView.SetWebViewClient(new Client(this));
                SetNativeControl(webView);
            }

            Load();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == WebView.SourceProperty.PropertyName)
            {
                Load();
            }
        }

        private void Load()
        {
            if (Element.Source is UrlWebViewSource source && !string.IsNullOrEmpty(source.Url) && !Navigating(source.Url))
            {
                Control.LoadUrl(source.Url);
            }
        }

        // Returns whether the element cancelled the navigation.
        private bool Navigating(string url)
        {
            var args = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, new UrlWebViewSource { Url = url }, url);
            ((IWebViewController)Element).SendNavigating(args);
            return args.Cancel;
        }

        private sealed class Client : global::Android.Webkit.WebViewClient
        {
            private readonly WebViewRenderer _renderer;

            public Client(WebViewRenderer renderer) => _renderer = renderer;

            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request) =>
                _renderer.Element != null && _renderer.Navigating(request.Url.ToString());

            public override void OnPageFinished(global::Android.Webkit.WebView view, string url) =>
                (_renderer.Element as IWebViewController)?.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage,
                    new UrlWebViewSource { Url = url }, url, view.Error == null ? WebNavigationResult.Success : WebNavigationResult.Failure));
        }
    }

    public class FormsAppCompatActivity : global::AndroidX.AppCompat.App.AppCompatActivity
    {
        private FormsHost _host;
        private bool _started;
        private bool _restarted;

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (!Forms.IsInitialized)
            {
                throw new InvalidOperationException("Call Forms.Init() before LoadApplication()");
            }

            Application.SetCurrentApplication(application);
            _host = new FormsHost(this, application);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (!_started)
            {
                _started = true;
                _host?.App.SendStart();
            }
            else if (_restarted)
            {
                _restarted = false;
                _host?.App.SendResume();
            }
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            _restarted = true;
        }

        protected override void OnResume()
        {
            base.OnResume();
            _host?.Attach();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _host?.App.SendSleep();
        }

        protected override void OnDestroy()
        {
            _host?.Detach();
            base.OnDestroy();
        }

        [Obsolete("deprecated")]
        public override void OnBackPressed()
        {
            if (_host != null && _host.SendBackButtonPressed())
            {
                return;
            }

            base.OnBackPressed();
        }
    }
}

namespace Phone
{
    using Xamarin.Forms;
    using Xamarin.Forms.Platform.Android;

    // The platform side of a loaded Forms application: the modal stack, Appearing/Disappearing, renderers of the head's [ExportRenderer] types, layout and back presses.
    internal sealed class FormsHost : INavigation
    {
        private static PropertyInfo _popupInstance;
        private readonly Android.App.Activity _activity;
        private readonly List<Page> _modals = new List<Page>();
        private readonly Dictionary<VisualElement, IVisualElementRenderer> _renderers = new Dictionary<VisualElement, IVisualElementRenderer>();
        private readonly HashSet<TimePicker> _timePickers = new HashSet<TimePicker>();
        private List<Page> _appeared = new List<Page>();
        private bool _attached;

        public FormsHost(Android.App.Activity activity, Application app)
        {
            _activity = activity;
            App = app;
            Current = this;
            app.NavigationProxy.Inner = this;
            FullSync();
        }

        public static FormsHost Current { get; private set; }

        public Application App { get; }

        public IReadOnlyList<Page> ModalStack => _modals.ToList();

        public IReadOnlyList<Page> NavigationStack => Array.Empty<Page>();

        public static IReadOnlyList<Page> Popups()
        {
            if (_popupInstance == null)
            {
                _popupInstance = Type.GetType("Rg.Plugins.Popup.Services.PopupNavigation, Rg.Plugins.Popup")?.GetProperty("Instance");
                if (_popupInstance == null)
                {
                    return Array.Empty<Page>();
                }
            }

            var navigation = _popupInstance.GetValue(null);
            var stack = navigation?.GetType().GetProperty("PopupStack")?.GetValue(navigation) as IEnumerable;
            return stack?.OfType<Page>().ToList() ?? (IReadOnlyList<Page>)Array.Empty<Page>();
        }

        public static IEnumerable<View> SlideMenus(Page page)
        {
            for (var type = page.GetType(); type != null && type != typeof(Page); type = type.BaseType)
            {
                if (type.FullName != "SlideOverKit.MenuContainerPage")
                {
                    continue;
                }

                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var value = field.GetValue(page);
                    var values = value is IDictionary d ? d.Values : value is View ? new[] { value } : value as IEnumerable;
                    foreach (var v in values?.OfType<View>() ?? Enumerable.Empty<View>())
                    {
                        if (IsSlideMenu(v.GetType()))
                        {
                            yield return v;
                        }
                    }
                }
            }
        }

        public static bool IsSlideMenuShown(View menu) => menu.GetType().GetProperty("IsShown")?.GetValue(menu) is true;

        // A hidden up menu still shows its dragger part (e.g. a collapsed bottom sheet).
        public static bool IsSlideMenuPeeking(View menu) => menu.GetType().GetProperty("DraggerButtonHeight")?.GetValue(menu) is double h && h > 0;

        private static bool IsSlideMenu(Type type) => type != null && (type.FullName == "SlideOverKit.SlideMenuView" || IsSlideMenu(type.BaseType));

        public IVisualElementRenderer RendererOf(VisualElement element) => _renderers.TryGetValue(element, out var r) ? r : null;

        // The page the user sees: the top popup, else the top modal page, else the main page's current page.
        public Page TopPage()
        {
            var shown = Shown();
            return shown.LastOrDefault(p => !(p is IPageContainer<Page> c && c.CurrentPage != null));
        }

        public void Attach()
        {
            Current = this;
            _attached = true;
            Sync();
        }

        public void Detach()
        {
            foreach (var page in Enumerable.Reverse(_appeared))
            {
                page.SendDisappearing();
            }

            _appeared.Clear();
            _attached = false;
            foreach (var renderer in _renderers.Values.ToList())
            {
                (renderer as IDisposable)?.Dispose();
            }

            _renderers.Clear();
            if (Current == this)
            {
                Current = null;
            }
        }

        // After every main-thread message: pages that left the screen disappear, pages that came on it appear.
        public void Sync()
        {
            if (!_attached)
            {
                return;
            }

            var shown = Shown();
            if (shown.SequenceEqual(_appeared))
            {
                return;
            }

            var old = _appeared;
            _appeared = shown;
            foreach (var page in Enumerable.Reverse(old).Where(p => !shown.Contains(p)))
            {
                page.SendDisappearing();
            }

            FullSync();
            foreach (var page in shown.Where(p => !old.Contains(p)))
            {
                page.SendAppearing();
            }
        }

        // What a platform does for the element tree: every element gets IsPlatformEnabled, the head's renderers are created and disposed, shown pages are laid out on the screen.
        public void FullSync()
        {
            var seen = new HashSet<VisualElement>();
            var roots = new List<Element> { App.MainPage };
            roots.AddRange(_modals);
            roots.AddRange(Popups());
            foreach (var root in roots.Where(r => r != null))
            {
                Enable(root, seen);
            }

            foreach (var stale in _renderers.Keys.Where(e => !seen.Contains(e)).ToList())
            {
                var renderer = _renderers[stale];
                _renderers.Remove(stale);
                (renderer as IDisposable)?.Dispose();
            }

            var screen = new Rectangle(0, 0, DeviceSettings.ScreenWidthPixels / DeviceSettings.Density, DeviceSettings.ScreenHeightPixels / DeviceSettings.Density);
            foreach (var page in Shown().Where(p => p.Parent is Application || p.Parent == null || Popups().Contains(p)))
            {
                if (page.Bounds != screen)
                {
                    page.Layout(screen);
                }

                foreach (var menu in SlideMenus(page))
                {
                    var size = new Rectangle(0, 0, menu.WidthRequest > 0 ? menu.WidthRequest : screen.Width, menu.HeightRequest > 0 ? menu.HeightRequest : screen.Height);
                    if (menu.Bounds.Size != size.Size)
                    {
                        menu.Layout(size);
                    }
                }
            }
        }

        public bool SendBackButtonPressed()
        {
            if (_modals.Count > 0)
            {
                if (!_modals[^1].SendBackButtonPressed())
                {
                    App.NavigationProxy.PopModalAsync(true);
                }

                return true;
            }

            return App.MainPage?.SendBackButtonPressed() ?? false;
        }

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        public Task PushModalAsync(Page page, bool animated)
        {
            _modals.Add(page);
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        public Task<Page> PopModalAsync(bool animated)
        {
            if (_modals.Count == 0)
            {
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            }

            var page = _modals[^1];
            _modals.RemoveAt(_modals.Count - 1);
            return Task.FromResult(page);
        }

        public void InsertPageBefore(Page page, Page before) => throw NotGlobal();

        public Task<Page> PopAsync() => throw NotGlobal();

        public Task<Page> PopAsync(bool animated) => throw NotGlobal();

        public Task PopToRootAsync() => throw NotGlobal();

        public Task PopToRootAsync(bool animated) => throw NotGlobal();

        public Task PushAsync(Page page) => throw NotGlobal();

        public Task PushAsync(Page page, bool animated) => throw NotGlobal();

        public void RemovePage(Page page) => throw NotGlobal();

        private static Exception NotGlobal() => new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        private List<Page> Shown()
        {
            var shown = new List<Page>();
            for (var page = _modals.Count > 0 ? _modals[^1] : App.MainPage; page != null; page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                shown.Add(page);
            }

            shown.AddRange(Popups());
            return shown;
        }

        // Android's time picker dialog for a focused TimePicker: answered with a time "hh:mm", OK (the time shown) or Cancel.
        private static bool ShowTimeDialog(TimePicker picker)
        {
            var shown = picker.Time.ToString(@"hh\:mm");
            Launcher.Current.Screen.ShowDialog(new Dialog("Time picker", null, null, new[] { "OK", "Cancel" }, answer =>
            {
                if (answer != "Cancel" && TimeSpan.TryParseExact(answer == "OK" ? shown : answer, @"h\:mm", System.Globalization.CultureInfo.InvariantCulture, out var time))
                {
                    picker.SetValueFromRenderer(TimePicker.TimeProperty, time);
                }

                picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
            }, () => picker.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false)) { Input = shown, Placeholder = "hh:mm" });
            return true;
        }

        private void Enable(Element element, HashSet<VisualElement> seen)
        {
            if (element is VisualElement visual)
            {
                if (!seen.Add(visual))
                {
                    return;
                }

                visual.IsPlatformEnabled = true;
                if (visual is TimePicker picker && _timePickers.Add(picker))
                {
                    picker.FocusChangeRequested += (sender, args) => args.Result = args.Focus && ShowTimeDialog(picker);
                }

                if (!_renderers.ContainsKey(visual))
                {
                    var type = Registrar.Registered.GetHandlerType(visual.GetType());
                    if (type != null && typeof(IVisualElementRenderer).IsAssignableFrom(type))
                    {
                        var renderer = (IVisualElementRenderer)(type.GetConstructor(new[] { typeof(Context) }) != null
                            ? Activator.CreateInstance(type, _activity)
                            : Activator.CreateInstance(type));
                        _renderers[visual] = renderer;
                        renderer.SetElement(visual);
                    }
                }
            }

            foreach (var child in element.LogicalChildren.ToList())
            {
                Enable(child, seen);
            }

            if (element is Page page)
            {
                foreach (var menu in SlideMenus(page))
                {
                    Enable(menu, seen);
                }
            }
        }
    }

    internal sealed class PhonePlatformServices : IPlatformServices
    {
        private static readonly HttpClient Http = new HttpClient();

        public bool IsInvokeRequired => !Android.OS.Looper.MainLooper.IsCurrentThread;

        public string RuntimePlatform => Device.Android;

        public OSAppTheme RequestedTheme => AndroidX.AppCompat.App.AppCompatDelegate.DefaultNightMode == AndroidX.AppCompat.App.AppCompatDelegate.ModeNightYes ? OSAppTheme.Dark : OSAppTheme.Light;

        public void BeginInvokeOnMainThread(Action action) => Android.OS.Looper.MainLooper.Post(action, 0);

        public Ticker CreateTicker() => new PhoneTicker();

        public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();

        public string GetHash(string input) => GetMD5Hash(input);

        public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();

        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
        {
            NamedSize.Micro => 10,
            NamedSize.Small => 14,
            NamedSize.Medium => 17,
            NamedSize.Large => 22,
            NamedSize.Body => 16,
            NamedSize.Caption => 12,
            NamedSize.Title => 24,
            NamedSize.Subtitle => 16,
            _ => 14
        };

        public Color GetNamedColor(string name) => Color.Default;

        // With the network off the request fails at the device's NetworkProxy, as the app's own requests do.
        public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            var response = await Http.GetAsync(uri, cancellationToken).ConfigureAwait(false);
            return response.IsSuccessStatusCode ? await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false) : null;
        }

        public IIsolatedStorageFile GetUserStoreForApplication() => new AppStorage();

        public void OpenUriAction(Uri uri) => Launcher.Current.StartActivity(null, new Android.Content.Intent(Android.Content.Intent.ActionView, Android.Net.Uri.Parse(uri.OriginalString)), -1);

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            var looper = Android.OS.Looper.MainLooper;
            var delay = (long)interval.TotalMilliseconds;
            void Tick()
            {
                if (callback())
                {
                    looper.Post(Tick, delay);
                }
            }

            looper.Post(Tick, delay);
        }

        public void QuitApplication() => Launcher.Current?.Screen.Print("Application.Quit: the platform does not implement it on Android");

        // Text measured at about half an em a character, wrapped to the width it is given.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            var (text, font, pad) = view switch
            {
                Label l => (l.FormattedText?.ToString() ?? l.Text, l.FontSize, 0.0),
                Button b => (b.Text, b.FontSize, 12.0),
                Entry e => (string.IsNullOrEmpty(e.Text) ? e.Placeholder : e.Text, e.FontSize, 10.0),
                InputView i => (string.IsNullOrEmpty(i.Text) ? i.Placeholder : i.Text, 14.0, 10.0),
                _ => (null, 14.0, 0.0)
            };
            if (text == null)
            {
                return new SizeRequest(view is Layout ? Size.Zero : new Size(40, 40));
            }

            font = font > 0 ? font : 14;
            var lineWidth = text.Length * font * 0.55;
            var available = double.IsInfinity(widthConstraint) ? lineWidth : Math.Max(1, widthConstraint - 2 * pad);
            var lines = Math.Max(1, (int)Math.Ceiling(lineWidth / Math.Max(1, available))) + text.Count(c => c == '\n');
            return new SizeRequest(new Size(Math.Min(lineWidth, available) + 2 * pad, lines * font * 1.2 + 2 * pad));
        }

        private sealed class AppStorage : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(DeviceSettings.DeviceDir, "files", path.TrimStart('/'));

            public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(Full(path)));

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }
    }

    // Animation frames at about 60 a second on the main looper.
    internal sealed class PhoneTicker : Ticker
    {
        private bool _running;

        protected override void EnableTimer()
        {
            if (_running)
            {
                return;
            }

            _running = true;
            var looper = Android.OS.Looper.MainLooper;
            void Frame()
            {
                if (_running)
                {
                    SendSignals();
                    looper.Post(Frame, 16);
                }
            }

            looper.Post(Frame, 16);
        }

        protected override void DisableTimer() => _running = false;
    }

    internal sealed class PhoneDeviceInfo : DeviceInfo
    {
        public override Size PixelScreenSize => new Size(DeviceSettings.ScreenWidthPixels, DeviceSettings.ScreenHeightPixels);

        public override Size ScaledScreenSize => new Size(DeviceSettings.ScreenWidthPixels / ScalingFactor, DeviceSettings.ScreenHeightPixels / ScalingFactor);

        public override double ScalingFactor => DeviceSettings.Density;
    }

    internal sealed class SystemResources : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources() => new ResourceDictionary();
    }
}
