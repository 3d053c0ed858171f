// Stand-in for the Android system: the device settings, the launcher and activity lifecycle, the app's context, resources and SharedPreferences files.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Phone
{
    // The phone's settings, read from the environment each time they are asked for.
    public static class DeviceSettings
    {
        public const int ScreenWidthPixels = 1080;
        public const int ScreenHeightPixels = 2340;
        public const float Density = 2.625f;

        public static string DeviceDir => Env("TAXI_DEVICE_DIR") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".taxi-device");

        public static bool NetworkOn => !string.Equals(Env("TAXI_NETWORK"), "off", StringComparison.OrdinalIgnoreCase);

        public static string Model => Env("TAXI_DEVICE_MODEL") ?? "Pixel";

        public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;

        public static string Gallery => Env("TAXI_GALLERY");

        public static string Microphone => Env("TAXI_MICROPHONE");

        // Whether the phone's browser offers the Custom Tabs service.
        public static bool CustomTabs => !string.Equals(Env("TAXI_CUSTOM_TABS"), "off", StringComparison.OrdinalIgnoreCase);

        // The GPS position, or null when location is off.
        public static (double Latitude, double Longitude, double? Accuracy)? Gps
        {
            get
            {
                var value = Env("TAXI_GPS");
                if (value == null || value.Equals("off", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                var parts = value.Split(',').Select(p => double.Parse(p.Trim(), CultureInfo.InvariantCulture)).ToArray();
                if (parts.Length < 2 || parts.Length > 3)
                {
                    throw new FormatException("TAXI_GPS must be \"lat,lng[,accuracy]\" or \"off\": " + value);
                }

                return (parts[0], parts[1], parts.Length == 3 ? parts[2] : null);
            }
        }

        // The user's answer to a request for an Android permission ("android.permission.RECORD_AUDIO") or a group ("microphone").
        public static bool IsGranted(string permission)
        {
            var name = permission.Substring(permission.LastIndexOf('.') + 1).ToUpperInvariant();
            var group = name switch
            {
                "ACCESS_FINE_LOCATION" or "ACCESS_COARSE_LOCATION" or "ACCESS_BACKGROUND_LOCATION" => "location",
                "RECORD_AUDIO" => "microphone",
                "POST_NOTIFICATIONS" => "notifications",
                "READ_EXTERNAL_STORAGE" or "WRITE_EXTERNAL_STORAGE" or "READ_MEDIA_IMAGES" => "photos",
                "CALL_PHONE" => "phone",
                _ => name.ToLowerInvariant()
            };
            var answer = "granted";
            foreach (var entry in (Env("TAXI_PERMISSIONS") ?? "").Split(',').Select(e => e.Trim()).Where(e => e.Length > 0))
            {
                var pair = entry.Split('=');
                if (pair.Length == 1)
                {
                    answer = entry;
                }
                else if (new[] { group, name, permission }.Any(n => n.Equals(pair[0].Trim(), StringComparison.OrdinalIgnoreCase)))
                {
                    return pair[1].Trim().Equals("granted", StringComparison.OrdinalIgnoreCase);
                }
            }

            return answer.Equals("granted", StringComparison.OrdinalIgnoreCase);
        }

        private static string Env(string name)
        {
            var value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        }
    }

    // The connection the app's own HTTP requests take: with the network off they fail as on a phone without one.
    internal sealed class NetworkProxy : System.Net.IWebProxy
    {
        public System.Net.ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => new Uri("http://no-network.invalid");

        public bool IsBypassed(Uri host) => DeviceSettings.NetworkOn;
    }

    internal enum ActivityState
    {
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed
    }

    // Another app on top of ours (browser, dialer, store), opened by an intent.
    internal sealed class ExternalApp
    {
        public string Name;
        public Intent Intent;
        public Activity Caller;
        public int RequestCode;
        public Android.Webkit.WebView Page;
    }

    // What Android does for the app: starts its main launcher activity, runs the main looper, and drives the activity lifecycle from the user's actions.
    public sealed class Launcher
    {
        private readonly List<object> _stack = new List<object>();
        private readonly Type _activityType;
        private readonly ActivityAttribute _activityAttribute;
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim();
        private readonly ManualResetEventSlim _ended = new ManualResetEventSlim();
        private readonly HashSet<string> _held;
        private readonly List<WeakReference<Android.Webkit.WebView>> _webViews = new List<WeakReference<Android.Webkit.WebView>>();
        private readonly string _link;
        private bool _home;

        private Launcher(Assembly app, TextWriter output, string link)
        {
            App = app;
            _link = link;
            _activityType = app.GetTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                            ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] activity in " + app.GetName().Name);
            _activityAttribute = _activityType.GetCustomAttribute<ActivityAttribute>();
            _held = File.Exists(HeldFile) ? File.ReadAllLines(HeldFile).ToHashSet() : new HashSet<string>();
            Looper = new Looper();
            Screen = new Screen(this, output);
            System.Net.Http.HttpClient.DefaultProxy = new NetworkProxy();
            SharedPreferencesFile.CloseAll();
            Java.Util.Locale.Default = null;
            ApplicationContext = new Android.App.Application(new DeviceContext(this, new Configuration()));
            AppResources.Load(app);
        }

        public static Launcher Current { get; private set; }

        public static event Action<Activity> ActivityResumed;

        public Assembly App { get; }

        public Screen Screen { get; }

        public Context ApplicationContext { get; }

        public Exception Crash { get; private set; }

        public bool IsRunning => !_ended.IsSet;

        public Activity TopActivity => _stack.OfType<Activity>().LastOrDefault();

        internal Looper Looper { get; }

        internal object Top => _stack.LastOrDefault();

        internal bool AtHome => _home;

        // The web views alive in the app, newest last.
        public IEnumerable<Android.Webkit.WebView> WebViews => _webViews.Select(w => w.TryGetTarget(out var v) ? v : null).Where(v => v != null && !v.IsDestroyed).ToList();

        private static string HeldFile => Path.Combine(DeviceSettings.DeviceDir, "permissions");

        // Starts the app (by a link, when given, as when another app opens it) and answers the screen's commands from input, one a line, until quit, the end of input, or the app's end. Returns 0, or 1 after a crash.
        public static int Run(Assembly app, TextReader input, TextWriter output, string link = null)
        {
            var launcher = Start(app, output, link);
            var lines = Task.Run(() => input.ReadLine());
            while (launcher.IsRunning)
            {
                if (Task.WaitAny(new Task[] { lines }, 200) < 0)
                {
                    continue;
                }

                if (lines.Result == null)
                {
                    break;
                }

                launcher.Screen.Run(lines.Result);
                lines = Task.Run(() => input.ReadLine());
            }

            launcher.Stop();
            return launcher.Crash == null ? 0 : 1;
        }

        // Starts the app on its own main thread and returns once the launcher activity is resumed (or has crashed).
        public static Launcher Start(Assembly app, TextWriter output = null, string link = null)
        {
            var launcher = new Launcher(app, output ?? Console.Out, link);
            Current = launcher;
            new Thread(launcher.Main) { Name = "main", IsBackground = true }.Start();
            launcher._ready.Wait();
            return launcher;
        }

        // Ends the app as when its task is removed: every activity is destroyed and the main looper stops.
        public void Stop()
        {
            if (IsRunning)
            {
                Post(() =>
                {
                    foreach (var activity in _stack.OfType<Activity>().Reverse().ToList())
                    {
                        Destroy(activity);
                    }

                    _stack.Clear();
                    End();
                });
            }

            _ended.Wait(TimeSpan.FromSeconds(10));
        }

        public bool WaitForEnd(TimeSpan timeout) => _ended.Wait(timeout);

        // Runs on the main thread and waits; an exception there crashes the app, as on the phone.
        internal T Invoke<T>(Func<T> func)
        {
            if (Looper.IsCurrentThread)
            {
                return func();
            }

            var result = default(T);
            var threw = false;
            using var done = new ManualResetEventSlim();
            if (!Looper.Post(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch
                    {
                        threw = true;
                        throw;
                    }
                    finally
                    {
                        done.Set();
                    }
                }, 0))
            {
                throw new InvalidOperationException("the app is not running");
            }

            WaitHandle.WaitAny(new[] { done.WaitHandle, _ended.WaitHandle });
            if (threw || !done.IsSet)
            {
                _ended.Wait(TimeSpan.FromSeconds(10));
                throw new InvalidOperationException(Crash != null ? "the app crashed" : "the app is not running");
            }

            return result;
        }

        internal void Post(Action action) => Looper.Post(action, 0);

        internal void Add(Android.Webkit.WebView view) => _webViews.Add(new WeakReference<Android.Webkit.WebView>(view));

        private void Main()
        {
            Looper.MainLooper = Looper;
            Post(() => Launch(_link == null ? new Intent(Intent.ActionMain) : new Intent(Intent.ActionView, Android.Net.Uri.Parse(_link))));
            Screen.StartTicking();
            try
            {
                Looper.Loop(() => FormsHost.Current?.Sync());
            }
            catch (Exception e)
            {
                Crash = e is TargetInvocationException { InnerException: not null } ? e.InnerException : e;
                Screen.Print("FATAL EXCEPTION: main\n" + Crash);
            }
            finally
            {
                Looper.Quit();
                _ready.Set();
                _ended.Set();
            }
        }

        private void End()
        {
            Screen.Print("(app closed)");
            Looper.Quit();
        }

        private void Launch(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(_activityType);
            activity.Intent = intent;
            _stack.Add(activity);
            Android.App.Application.Context = ApplicationContext;
            activity.PerformAttach(new DeviceContext(this, new Configuration { Locale = Java.Util.Locale.Default }));
            activity.State = ActivityState.Created;
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                Resume(activity);
            }

            _ready.Set();
        }

        private void Pause(Activity activity)
        {
            if (activity?.State == ActivityState.Resumed)
            {
                activity.State = ActivityState.Paused;
                activity.PerformPause();
            }
        }

        private void StopActivity(Activity activity)
        {
            Pause(activity);
            if (activity?.State is ActivityState.Paused or ActivityState.Started)
            {
                activity.State = ActivityState.Stopped;
                activity.PerformStop();
            }
        }

        private void Resume(Activity activity, Action beforeResume = null)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
            }

            if (activity.State is ActivityState.Created or ActivityState.Stopped)
            {
                activity.State = ActivityState.Started;
                activity.PerformStart();
            }

            beforeResume?.Invoke();
            if (activity.State is ActivityState.Started or ActivityState.Paused)
            {
                activity.State = ActivityState.Resumed;
                activity.PerformResume();
                ActivityResumed?.Invoke(activity);
            }
        }

        private void Destroy(Activity activity)
        {
            StopActivity(activity);
            if (activity.State != ActivityState.Destroyed)
            {
                activity.State = ActivityState.Destroyed;
                activity.PerformDestroy();
            }
        }

        // A configuration change (the app's language): the activity is destroyed and a new one created for the same intent.
        internal void Recreate(Activity activity) => Post(() =>
        {
            if (_stack.Remove(activity))
            {
                Destroy(activity);
                Launch(activity.Intent);
            }
        });

        internal void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            Post(() =>
            {
                if (!_stack.Contains(activity))
                {
                    return;
                }

                var wasTop = Top == activity;
                Pause(activity);
                _stack.Remove(activity);
                if (wasTop && _stack.LastOrDefault() is Activity next && !_home)
                {
                    Resume(next);
                }

                Destroy(activity);
                if (_stack.Count == 0)
                {
                    End();
                }
            });
        }

        // Another app handles the intent (or ours, when one of its intent filters matches).
        internal void StartActivity(Activity caller, Intent intent, int requestCode)
        {
            if (Matches(intent, false))
            {
                Deliver(intent);
                return;
            }

            var name = intent.Data?.Scheme?.ToLowerInvariant() switch
            {
                "http" or "https" => intent.CustomTab ? "Custom tab" : "Browser",
                "tel" => "Phone",
                "market" => "Play Store",
                "mailto" => "Mail",
                "sms" or "smsto" => "Messages",
                "geo" => "Maps",
                _ => null
            };
            if (name == null)
            {
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            }

            var below = TopActivity;
            Pause(below);
            var app = new ExternalApp { Name = name, Intent = intent, Caller = caller, RequestCode = requestCode };
            _stack.Add(app);
            if (intent.CustomTab)
            {
                app.Page = new Android.Webkit.WebView(caller);
                app.Page.LoadUrl(intent.Data.ToString());
            }

            Screen.Print($"({name} opens {intent.Data})");
            StopActivity(below);
        }

        internal string Open(string uri)
        {
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri));
            if (!Matches(intent, true))
            {
                try
                {
                    StartActivity(null, intent, -1);
                }
                catch (ActivityNotFoundException)
                {
                    return "no app on the phone can open " + uri;
                }

                return null;
            }

            Deliver(intent);
            return null;
        }

        private void Deliver(Intent intent)
        {
            _home = false;
            var existing = _stack.OfType<Activity>().LastOrDefault(a => a.GetType() == _activityType && !a.IsFinishing);
            var mode = _activityAttribute.LaunchMode;
            if (existing != null && (mode is LaunchMode.SingleTask or LaunchMode.SingleInstance || (mode == LaunchMode.SingleTop && Top == existing)))
            {
                while (Top != existing)
                {
                    var above = Top;
                    _stack.RemoveAt(_stack.Count - 1);
                    if (above is Activity a)
                    {
                        Destroy(a);
                    }
                }

                Pause(existing);
                existing.PerformNewIntent(intent);
                Resume(existing);
                return;
            }

            var below = TopActivity;
            Pause(below);
            Launch(intent);
            StopActivity(below);
        }

        private bool Matches(Intent intent, bool browsable)
        {
            var uri = intent.Data;
            return uri != null && _activityType.GetCustomAttributes<IntentFilterAttribute>().Any(f =>
                f.Actions.Contains(intent.Action) &&
                (f.Categories ?? Array.Empty<string>()).Contains(Intent.CategoryDefault) &&
                (!browsable || (f.Categories ?? Array.Empty<string>()).Contains(Intent.CategoryBrowsable)) &&
                f.DataScheme == uri.Scheme &&
                (f.DataHost == null || f.DataHost == uri.Host) &&
                (f.DataPathPrefix == null || uri.Path.StartsWith(f.DataPathPrefix, StringComparison.Ordinal)));
        }

        internal string Back()
        {
            _home = false;
            switch (Top)
            {
                case ExternalApp app:
                    _stack.RemoveAt(_stack.Count - 1);
                    app.Page?.Destroy();
                    if (TopActivity is Activity below)
                    {
                        Resume(below, () =>
                        {
                            if (app.RequestCode >= 0 && app.Caller == below)
                            {
                                below.PerformActivityResult(app.RequestCode, Result.Canceled, null);
                            }
                        });
                    }

                    return null;
                case Activity activity:
#pragma warning disable CS0618
                    activity.OnBackPressed();
#pragma warning restore CS0618
                    return null;
                default:
                    return "nothing to go back from";
            }
        }

        internal void Sleep()
        {
            _home = true;
            StopActivity(TopActivity);
        }

        internal void Wake()
        {
            _home = false;
            if (Top is Activity activity)
            {
                Resume(activity);
            }
        }

        internal bool IsHeld(string permission) => _held.Contains(permission) && DeviceSettings.IsGranted(permission);

        // The system permission dialog: it covers the activity, and the user's answers come from TAXI_PERMISSIONS.
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            Post(() =>
            {
                var dialog = permissions.Any(p => !IsHeld(p));
                if (dialog)
                {
                    Pause(activity);
                }

                var results = permissions.Select(p => DeviceSettings.IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
                for (var i = 0; i < permissions.Length; i++)
                {
                    if (results[i] == Permission.Granted)
                    {
                        _held.Add(permissions[i]);
                    }
                }

                Directory.CreateDirectory(DeviceSettings.DeviceDir);
                File.WriteAllLines(HeldFile, _held);
                if (dialog)
                {
                    Screen.Print("(permission dialog: " + string.Join(", ", permissions.Select((p, i) => p.Substring(p.LastIndexOf('.') + 1) + " " + results[i].ToString().ToLowerInvariant())) + ")");
                }

                activity.OnRequestPermissionsResult(requestCode, permissions, results);
                if (dialog && !_home && Top == activity)
                {
                    Resume(activity);
                }
            });
        }
    }

    // The device's own context: the app's resources, preference files, permissions and the other apps on the phone.
    internal sealed class DeviceContext : Context
    {
        private readonly Launcher _launcher;

        public DeviceContext(Launcher launcher, Configuration configuration)
        {
            _launcher = launcher;
            Resources = new Resources(configuration);
        }

        public override Resources Resources { get; }

        public override Context ApplicationContext => _launcher.ApplicationContext;

        public override string PackageName => _launcher.App.GetName().Name.ToLowerInvariant();

        public override ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferencesFile.Get(name);

        public override Permission CheckSelfPermission(string permission) => _launcher.IsHeld(permission) ? Permission.Granted : Permission.Denied;

        public override void StartActivity(Intent intent) => _launcher.StartActivity(null, intent, -1);

        public override Context CreateConfigurationContext(Configuration overrideConfiguration) => new DeviceContext(_launcher, overrideConfiguration);
    }

    // One preference set, kept as Android keeps it: <device folder>/shared_prefs/<name>.xml.
    internal sealed class SharedPreferencesFile : ISharedPreferences
    {
        private static readonly Dictionary<string, SharedPreferencesFile> Opened = new Dictionary<string, SharedPreferencesFile>();
        private readonly string _path;
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        private SharedPreferencesFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
            {
                return;
            }

            foreach (var e in XDocument.Load(path).Root.Elements())
            {
                var key = (string)e.Attribute("name");
                var value = (string)e.Attribute("value");
                _values[key] = e.Name.LocalName switch
                {
                    "string" => e.Value,
                    "boolean" => bool.Parse(value),
                    "int" => int.Parse(value, CultureInfo.InvariantCulture),
                    "long" => long.Parse(value, CultureInfo.InvariantCulture),
                    "float" => float.Parse(value, CultureInfo.InvariantCulture),
                    _ => throw new InvalidDataException("unknown preference type " + e.Name.LocalName + " in " + path)
                };
            }
        }

        public IDictionary<string, object> All
        {
            get
            {
                lock (_values)
                {
                    return new Dictionary<string, object>(_values);
                }
            }
        }

        public static void CloseAll()
        {
            lock (Opened)
            {
                Opened.Clear();
            }
        }

        public static SharedPreferencesFile Get(string name)
        {
            var path = Path.Combine(DeviceSettings.DeviceDir, "shared_prefs", name + ".xml");
            lock (Opened)
            {
                if (!Opened.TryGetValue(path, out var prefs))
                {
                    Opened[path] = prefs = new SharedPreferencesFile(path);
                }

                return prefs;
            }
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public string GetString(string key, string defValue) => Get(key, defValue);

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);

        public int GetInt(string key, int defValue) => Get(key, defValue);

        public long GetLong(string key, long defValue) => Get(key, defValue);

        public float GetFloat(string key, float defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public void Dispose()
        {
        }

        private T Get<T>(string key, T defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? (T)value : defValue;
            }
        }

        private void Write(Dictionary<string, object> changes, bool clear)
        {
            lock (_values)
            {
                if (clear)
                {
                    _values.Clear();
                }

                foreach (var change in changes)
                {
                    if (change.Value == null)
                    {
                        _values.Remove(change.Key);
                    }
                    else
                    {
                        _values[change.Key] = change.Value;
                    }
                }

                var map = new XElement("map", _values.Select(p => p.Value is string s
                    ? new XElement("string", new XAttribute("name", p.Key), s)
                    : new XElement(p.Value switch { bool => "boolean", int => "int", long => "long", _ => "float" },
                        new XAttribute("name", p.Key), new XAttribute("value", Convert.ToString(p.Value, CultureInfo.InvariantCulture).ToLowerInvariant()))));
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                using var writer = System.Xml.XmlWriter.Create(_path, new System.Xml.XmlWriterSettings { Encoding = new System.Text.UTF8Encoding(false), Indent = true });
                new XDocument(new XDeclaration("1.0", "utf-8", "yes"), map).Save(writer);
            }
        }

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferencesFile _file;
            private readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            private bool _clear;

            public Editor(SharedPreferencesFile file) => _file = file;

            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);

            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, value);

            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);

            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, value);

            public ISharedPreferencesEditor Remove(string key) => Put(key, null);

            public ISharedPreferencesEditor Clear()
            {
                _clear = true;
                return this;
            }

            public bool Commit()
            {
                _file.Write(_changes, _clear);
                return true;
            }

            public void Apply() => Commit();

            public void Dispose()
            {
            }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                _changes[key] = value;
                return this;
            }
        }
    }

    // The app's string resources: ids from its Resource.String class, texts from Resources/values*/strings.xml beside the app's assembly.
    internal static class AppResources
    {
        private static readonly Dictionary<string, Dictionary<string, string>> Folders = new Dictionary<string, Dictionary<string, string>>();
        private static Dictionary<int, string> _names = new Dictionary<int, string>();
        private static string _dir;

        public static void Load(Assembly app)
        {
            _dir = Path.Combine(Path.GetDirectoryName(app.Location) ?? AppContext.BaseDirectory, "Resources");
            _names = app.GetTypes().Where(t => t.Name == "String" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .Where(f => f.FieldType == typeof(int))
                .GroupBy(f => (int)f.GetValue(null))
                .ToDictionary(g => g.Key, g => g.First().Name);
            lock (Folders)
            {
                Folders.Clear();
            }
        }

        public static string GetString(int id, string language, string country)
        {
            if (!_names.TryGetValue(id, out var name))
            {
                return null;
            }

            var folders = new[] { $"values-{language}-r{country}", $"values-b+{language}+{country}", $"values-{language}", "values" };
            foreach (var folder in folders.Where(f => !f.EndsWith("-") && !f.EndsWith("-r") && !f.EndsWith("+")))
            {
                if (Strings(folder).TryGetValue(name, out var text))
                {
                    return text;
                }
            }

            return null;
        }

        private static Dictionary<string, string> Strings(string folder)
        {
            lock (Folders)
            {
                if (!Folders.TryGetValue(folder, out var strings))
                {
                    var file = Path.Combine(_dir, folder, "strings.xml");
                    Folders[folder] = strings = File.Exists(file)
                        ? XDocument.Load(file).Root.Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => Unescape(e.Value))
                        : new Dictionary<string, string>();
                }

                return strings;
            }
        }

        private static string Unescape(string text)
        {
            text = text.Trim();
            if (text.Length > 1 && text[0] == '"' && text[^1] == '"')
            {
                text = text.Substring(1, text.Length - 2);
            }

            return Regex.Replace(text, @"\\(.)", m => m.Groups[1].Value switch { "n" => "\n", "t" => "\t", var c => c });
        }
    }
}
