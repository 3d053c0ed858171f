// Stand-in for Mono.Android and AndroidX: the Android, Java and AndroidX types and members the head calls, backed by the device in Phone.*.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Phone;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Java.Interop
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ExportAttribute : Attribute
    {
        public ExportAttribute(string name) => Name = name;

        public string Name { get; }
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        private static Locale _default;

        public Locale(string language, string country)
        {
            Language = language ?? "";
            Country = country ?? "";
        }

        public static Locale Default
        {
            get => _default ??= FromCulture(CultureInfo.CurrentUICulture);
            set => _default = value;
        }

        public string Language { get; }

        public string Country { get; }

        public string ToLanguageTag() => Country.Length == 0 ? Language : Language + "-" + Country;

        public override string ToString() => Country.Length == 0 ? Language : Language + "_" + Country;

        private static Locale FromCulture(CultureInfo culture)
        {
            var parts = (culture.Name.Length == 0 ? "en-US" : culture.Name).Split('-');
            return new Locale(parts[0], parts.Length > 1 ? parts[^1] : "");
        }
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public void PutString(string key, string value) => _values[key] = value;

        public string GetString(string key) => _values.TryGetValue(key, out var v) ? v as string : null;

        public ICollection<string> KeySet() => _values.Keys;

        public override string ToString() => string.Join(", ", _values.Select(p => p.Key + "=" + p.Value));
    }

    public enum BuildVersionCodes
    {
        M = 23,
        N = 24,
        O = 26,
        P = 28,
        Q = 29,
        R = 30,
        S = 31,
        Tiramisu = 33,
        UpsideDownCake = 34
    }

    public static class Build
    {
        public static string Model => DeviceSettings.Model;

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => DeviceSettings.SdkInt;
        }
    }

    // The message queue of a thread; the main looper is the UI thread, and its thread carries a SynchronizationContext that posts to it.
    public sealed class Looper : Java.Lang.Object
    {
        private readonly PriorityQueue<Action, (long Due, long Seq)> _queue = new PriorityQueue<Action, (long, long)>();
        private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        private long _seq;
        private bool _quit;
        private Thread _thread;

        internal Looper()
        {
        }

        public static Looper MainLooper { get; internal set; }

        internal bool IsCurrentThread => Thread.CurrentThread == _thread;

        internal bool IsRunning => _thread != null && !_quit;

        internal bool Post(Action action, long delayMillis)
        {
            lock (_queue)
            {
                if (_quit)
                {
                    return false;
                }

                _queue.Enqueue(action, (_clock.ElapsedMilliseconds + Math.Max(0, delayMillis), _seq++));
                Monitor.PulseAll(_queue);
                return true;
            }
        }

        internal void Loop(Action afterEach)
        {
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperContext(this));
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    while (true)
                    {
                        if (_quit)
                        {
                            return;
                        }

                        if (_queue.TryPeek(out next, out var at))
                        {
                            var wait = at.Due - _clock.ElapsedMilliseconds;
                            if (wait <= 0)
                            {
                                _queue.Dequeue();
                                break;
                            }

                            Monitor.Wait(_queue, (int)Math.Min(wait, int.MaxValue));
                        }
                        else
                        {
                            Monitor.Wait(_queue);
                        }
                    }
                }

                next();
                afterEach?.Invoke();
            }
        }

        internal void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                _queue.Clear();
                Monitor.PulseAll(_queue);
            }
        }

        private sealed class LooperContext : SynchronizationContext
        {
            private readonly Looper _looper;

            public LooperContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state), 0);

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }

                using var done = new ManualResetEventSlim();
                if (_looper.Post(() =>
                    {
                        try
                        {
                            d(state);
                        }
                        finally
                        {
                            done.Set();
                        }
                    }, 0))
                {
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler : Java.Lang.Object
    {
        private readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper ?? throw new ArgumentNullException(nameof(looper));

        public bool Post(Action action) => _looper.Post(action, 0);

        public bool PostDelayed(Action action, long delayMillis) => _looper.Post(action, delayMillis);
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Configuration()
        {
        }

        public Configuration(Configuration other) => Locale = other?.Locale;

        public Java.Util.Locale Locale { get; set; }

        public void SetLocale(Java.Util.Locale locale) => Locale = locale;
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels => DeviceSettings.ScreenWidthPixels;

        public int HeightPixels => DeviceSettings.ScreenHeightPixels;

        public float Density => DeviceSettings.Density;
    }

    // The app's string resources: ids from the app's Resource.String class, texts from Resources/values[-qualifier]/strings.xml beside the app.
    public class Resources : Java.Lang.Object
    {
        public Resources(Configuration configuration) => Configuration = configuration;

        public Configuration Configuration { get; }

        public DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();

        public string GetString(int id)
        {
            var locale = Configuration.Locale ?? Java.Util.Locale.Default;
            return AppResources.GetString(id, locale.Language, locale.Country)
                   ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}

namespace Android.Net
{
    public sealed class Uri : Java.Lang.Object
    {
        private static readonly Regex Parts = new Regex(@"^(?:([a-zA-Z][a-zA-Z0-9+.\-]*):)?(?://([^/?#]*))?([^?#]*)(?:\?([^#]*))?");
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
            var m = Parts.Match(text);
            Scheme = m.Groups[1].Success ? m.Groups[1].Value : null;
            Host = m.Groups[2].Success ? m.Groups[2].Value.Split('@').Last().Split(':')[0] : null;
            Path = m.Groups[3].Value;
            Query = m.Groups[4].Success ? m.Groups[4].Value : null;
        }

        public string Scheme { get; }

        public string Host { get; }

        public string Path { get; }

        public string Query { get; }

        public static Uri Parse(string uriString) => new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString)));

        public override string ToString() => _text;
    }
}

namespace Android.Content
{
    public enum FileCreationMode
    {
        Private = 0
    }

    public interface ISharedPreferences : IDisposable
    {
        IDictionary<string, object> All { get; }

        bool Contains(string key);

        string GetString(string key, string defValue);

        bool GetBoolean(string key, bool defValue);

        int GetInt(string key, int defValue);

        long GetLong(string key, long defValue);

        float GetFloat(string key, float defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor PutBoolean(string key, bool value);

        ISharedPreferencesEditor PutInt(string key, int value);

        ISharedPreferencesEditor PutLong(string key, long value);

        ISharedPreferencesEditor PutFloat(string key, float value);

        ISharedPreferencesEditor Remove(string key);

        ISharedPreferencesEditor Clear();

        bool Commit();

        void Apply();
    }

    public class ActivityNotFoundException : Exception
    {
        public ActivityNotFoundException(string message) : base(message)
        {
        }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionDial = "android.intent.action.DIAL";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri) : this(action) => Data = uri;

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        internal bool CustomTab { get; set; }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public override string ToString() => $"Intent {{ act={Action} dat={Data} }}";
    }

    public abstract class Context : Java.Lang.Object
    {
        public abstract Resources Resources { get; }

        public abstract Context ApplicationContext { get; }

        public abstract string PackageName { get; }

        public string GetString(int resId) => Resources.GetString(resId);

        public abstract ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode);

        public abstract Permission CheckSelfPermission(string permission);

        public abstract void StartActivity(Intent intent);

        public abstract Context CreateConfigurationContext(Configuration overrideConfiguration);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper(Context @base) => BaseContext = @base;

        protected ContextWrapper()
        {
        }

        public Context BaseContext { get; private set; }

        public override Resources Resources => BaseContext.Resources;

        public override Context ApplicationContext => BaseContext.ApplicationContext;

        public override string PackageName => BaseContext.PackageName;

        protected virtual void AttachBaseContext(Context @base)
        {
            if (BaseContext != null)
            {
                throw new InvalidOperationException("Base context already set");
            }

            BaseContext = @base;
        }

        internal void PerformAttach(Context @base) => AttachBaseContext(@base);

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => BaseContext.GetSharedPreferences(name, mode);

        public override Permission CheckSelfPermission(string permission) => BaseContext.CheckSelfPermission(permission);

        public override void StartActivity(Intent intent) => BaseContext.StartActivity(intent);

        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => BaseContext.CreateConfigurationContext(overrideConfiguration);
    }
}

namespace Android.Views
{
    [Flags]
    public enum SoftInput
    {
        AdjustUnspecified = 0,
        AdjustResize = 16,
        AdjustPan = 32
    }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }

        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }

    public class View : Java.Lang.Object
    {
        public View(Context context) => Context = context;

        public Context Context { get; }
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public int ThemeResId { get; private set; }

        public virtual void SetTheme(int resid) => ThemeResId = resid;
    }
}

namespace Android.Widget
{
    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private readonly string _text;
        private readonly ToastLength _duration;

        private Toast(string text, ToastLength duration)
        {
            _text = text;
            _duration = duration;
        }

        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);

        public void Show() => Phone.Launcher.Current?.Screen.ShowToast(_text, _duration == ToastLength.Long ? 3500 : 2000);
    }
}

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public string Label { get; set; }

        public string Theme { get; set; }

        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;

        public string[] Actions { get; }

        public string[] Categories { get; set; }

        public string DataScheme { get; set; }

        public string DataHost { get; set; }

        public string DataPathPrefix { get; set; }

        public bool AutoVerify { get; set; }
    }

    public class Application : ContextWrapper
    {
        public Application(Context @base) : base(@base)
        {
        }

        public static Context Context { get; internal set; }
    }

    public class Activity : Android.Views.ContextThemeWrapper
    {
        internal ActivityState State;

        public virtual Intent Intent { get; set; }

        public virtual Android.Views.Window Window { get; private set; }

        public bool IsFinishing { get; internal set; }

        protected virtual void OnCreate(Android.OS.Bundle savedInstanceState) => Window ??= new Android.Views.Window();

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        [Obsolete("deprecated")]
        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Permission[] grantResults)
        {
        }

        public void RequestPermissions(string[] permissions, int requestCode) => Launcher.Current.RequestPermissions(this, permissions, requestCode);

        public virtual void Finish() => Launcher.Current.Finish(this);

        public void Recreate() => Launcher.Current.Recreate(this);

        public override void StartActivity(Intent intent) => Launcher.Current.StartActivity(this, intent, -1);

        public void StartActivityForResult(Intent intent, int requestCode) => Launcher.Current.StartActivity(this, intent, requestCode);

        internal void PerformCreate(Android.OS.Bundle state) => OnCreate(state);

        internal void PerformStart() => OnStart();

        internal void PerformRestart() => OnRestart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void PerformActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }
}

namespace Android.Webkit
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute
    {
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    public interface IWebResourceRequest
    {
        Android.Net.Uri Url { get; }

        bool IsForMainFrame { get; }
    }

    public class WebResourceError : Java.Lang.Object
    {
        internal WebResourceError(string description) => Description = description;

        public string Description { get; }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }

        public bool DomStorageEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon)
        {
        }

        public virtual void OnPageFinished(WebView view, string url)
        {
        }

        public virtual void OnReceivedError(WebView view, IWebResourceRequest request, WebResourceError error)
        {
        }

        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
    }

    // A web view that fetches its page from the network (the server stand-in) and keeps its JavaScript interfaces; no script runs in it, each one evaluated is shown.
    public class WebView : Android.Views.View
    {
        private static readonly HttpClient Http = new HttpClient(new HttpClientHandler { CookieContainer = new System.Net.CookieContainer() });
        private readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        private readonly List<string> _scripts = new List<string>();
        private WebViewClient _client = new WebViewClient();
        private int _load;

        public WebView(Context context) : base(context) => Launcher.Current?.Add(this);

        public WebSettings Settings { get; } = new WebSettings();

        public string Url { get; private set; }

        public string Title { get; private set; }

        public string PageText { get; private set; }

        // The page's links (text, absolute URL), for the user to follow.
        public IReadOnlyList<(string Text, string Url)> Links { get; private set; } = Array.Empty<(string, string)>();

        public string Error { get; private set; }

        public bool IsLoading { get; private set; }

        public bool IsDestroyed { get; private set; }

        public IReadOnlyList<string> EvaluatedScripts => _scripts;

        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => _interfaces;

        public void SetWebViewClient(WebViewClient client) => _client = client ?? new WebViewClient();

        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;

        public void RemoveJavascriptInterface(string name) => _interfaces.Remove(name);

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            if (IsDestroyed || !Settings.JavaScriptEnabled)
            {
                return;
            }

            _scripts.Add(script);
            Launcher.Current?.Screen.Print($"(web view \"{Title}\" runs {script})");
            if (resultCallback != null)
            {
                Android.OS.Looper.MainLooper.Post(() => resultCallback.OnReceiveValue(null), 0);
            }
        }

        public void Reload()
        {
            if (Url != null)
            {
                LoadUrl(Url);
            }
        }

        public void StopLoading()
        {
            _load++;
            IsLoading = false;
        }

        public void Destroy()
        {
            StopLoading();
            IsDestroyed = true;
        }

        public void LoadUrl(string url)
        {
            if (IsDestroyed || url == null)
            {
                return;
            }

            if (url.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
            {
                EvaluateJavascript(url.Substring(11), null);
                return;
            }

            var load = ++_load;
            var looper = Android.OS.Looper.MainLooper;
            Url = url;
            Title = PageText = Error = null;
            Links = Array.Empty<(string, string)>();
            IsLoading = true;
            looper.Post(() =>
            {
                if (load == _load)
                {
                    _client.OnPageStarted(this, url, null);
                }
            }, 0);
            FetchAsync(url).ContinueWith(t => looper.Post(() =>
            {
                if (load != _load)
                {
                    return;
                }

                IsLoading = false;
                if (t.IsFaulted)
                {
                    Error = t.Exception.GetBaseException().Message;
                    _client.OnReceivedError(this, new Request(url), new WebResourceError(Error));
                }
                else
                {
                    (Url, Title, PageText, Links) = t.Result;
                }

                _client.OnPageFinished(this, Url);
            }, 0));
        }

        // The user follows a link of the page: the client may take the navigation over, else the page loads.
        internal void Follow(string url)
        {
            if (!_client.ShouldOverrideUrlLoading(this, new Request(url)))
            {
                LoadUrl(url);
            }
        }

        private static async Task<(string Url, string Title, string Text, IReadOnlyList<(string, string)> Links)> FetchAsync(string url)
        {
            if (url.StartsWith("about:", StringComparison.OrdinalIgnoreCase))
            {
                return (url, "", "", Array.Empty<(string, string)>());
            }

            if (!DeviceSettings.NetworkOn)
            {
                throw new HttpRequestException("net::ERR_INTERNET_DISCONNECTED");
            }

            using var response = await Http.GetAsync(url).ConfigureAwait(false);
            var html = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            var title = Regex.Match(html, @"<title[^>]*>(.*?)</title>", RegexOptions.Singleline | RegexOptions.IgnoreCase).Groups[1].Value;
            var body = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            var text = Regex.Replace(body.Success ? body.Groups[1].Value : html, @"<script.*?</script>|<style.*?</style>|<[^>]+>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, @"\s+", " ").Trim());
            var status = response.IsSuccessStatusCode ? "" : $" (HTTP {(int)response.StatusCode})";
            var page = response.RequestMessage?.RequestUri ?? new Uri(url);
            var links = Regex.Matches(html, @"<a\s[^>]*href=""([^""]*)""[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                .Select(m => (System.Net.WebUtility.HtmlDecode(Regex.Replace(m.Groups[2].Value, "<[^>]+>", "").Trim()), new Uri(page, System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToString()))
                .ToList();
            return (page.ToString(), System.Net.WebUtility.HtmlDecode(title.Trim()) + status, text, links);
        }

        internal bool Exports(string exportName) => FindExport(exportName).Method != null;

        // The page's script calling a method of an interface object: only methods marked [JavascriptInterface] and [Export], on a background thread.
        internal string CallFromScript(string exportName, string data)
        {
            if (!Settings.JavaScriptEnabled)
            {
                throw new InvalidOperationException("JavaScript is disabled in this web view");
            }

            var (target, method) = FindExport(exportName);
            var parameters = method.GetParameters();
            var args = parameters.Length == 0 ? Array.Empty<object>() : new[] { Convert.ChangeType(data, parameters[0].ParameterType, CultureInfo.InvariantCulture) };
            var result = Task.Run(() => method.Invoke(target, args)).GetAwaiter().GetResult();
            return method.ReturnType == typeof(void) ? null : result?.ToString() ?? "null";
        }

        private (Java.Lang.Object Target, MethodInfo Method) FindExport(string exportName) => _interfaces.Values
            .SelectMany(o => o.GetType().GetMethods().Select(m => (o, m)))
            .FirstOrDefault(p => p.m.GetCustomAttribute<JavascriptInterfaceAttribute>() != null && p.m.GetCustomAttribute<Java.Interop.ExportAttribute>()?.Name == exportName);

        private sealed class Request : IWebResourceRequest
        {
            public Request(string url) => Url = Android.Net.Uri.Parse(url);

            public Android.Net.Uri Url { get; }

            public bool IsForMainFrame => true;
        }
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }

    public static class AppCompatDelegate
    {
        public const int ModeNightFollowSystem = -1;
        public const int ModeNightNo = 1;
        public const int ModeNightYes = 2;

        public static int DefaultNightMode { get; set; } = ModeNightFollowSystem;
    }
}

namespace AndroidX.Browser.CustomTabs
{
    public class CustomTabsIntent : Java.Lang.Object
    {
        private CustomTabsIntent()
        {
        }

        public Intent Intent { get; } = new Intent(Intent.ActionView) { CustomTab = true };

        public void LaunchUrl(Context context, Android.Net.Uri url) => context.StartActivity(Intent.SetData(url));

        public class Builder : Java.Lang.Object
        {
            public CustomTabsIntent Build() => new CustomTabsIntent();
        }
    }

    // Binding to the browser's Custom Tabs service: the device's browser offers it, so the connection comes up on the main looper.
    public abstract class CustomTabsServiceConnection : Java.Lang.Object
    {
        public abstract void OnCustomTabsServiceConnected(string name, CustomTabsClient client);

        public abstract void OnServiceDisconnected(string name);
    }

    public class CustomTabsClient : Java.Lang.Object
    {
        public const string BrowserPackage = "com.android.browser";

        public static bool BindCustomTabsService(Context context, string packageName, CustomTabsServiceConnection connection)
        {
            if (packageName != BrowserPackage || !DeviceSettings.CustomTabs)
            {
                return false;
            }

            new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(() => connection.OnCustomTabsServiceConnected(packageName, new CustomTabsClient()));
            return true;
        }
    }
}
