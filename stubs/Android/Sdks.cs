// Stand-ins for the device-side SDKs the head calls: Adjust, Firebase Analytics, AuditApp's rating prompt, FormsControls.Droid, FFImageLoading's renderer, Rg.Plugins.Popup, Plugin.CurrentActivity, Plugin.Permissions and Xamarin.Essentials' Platform.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Phone;

namespace Com.Adjust.Sdk
{
    public class AdjustConfig : Java.Lang.Object
    {
        public AdjustConfig(Context context, string appToken, string environment)
        {
            Context = context;
            AppToken = appToken;
            Environment = environment;
        }

        public Context Context { get; }

        public string AppToken { get; }

        public string Environment { get; }
    }

    public class AdjustEvent : Java.Lang.Object
    {
        public AdjustEvent(string eventToken) => EventToken = eventToken;

        public string EventToken { get; }
    }

    // Session tracking: a session starts at the first resume and again after the app was paused for 30 minutes.
    public static class Adjust
    {
        private static DateTime _pausedAt = DateTime.MinValue;

        public static AdjustConfig Config { get; private set; }

        public static int Sessions { get; private set; }

        public static bool IsActive { get; private set; }

        public static List<string> TrackedEvents { get; } = new List<string>();

        public static void TrackEvent(AdjustEvent adjustEvent)
        {
            lock (TrackedEvents)
            {
                TrackedEvents.Add(adjustEvent.EventToken);
            }
        }

        public static void OnCreate(AdjustConfig config) => Config = config ?? throw new ArgumentNullException(nameof(config));

        public static void OnResume()
        {
            if (Config == null || IsActive)
            {
                return;
            }

            if (DateTime.UtcNow - _pausedAt >= TimeSpan.FromMinutes(30))
            {
                Sessions++;
            }

            IsActive = true;
        }

        public static void OnPause()
        {
            if (IsActive)
            {
                IsActive = false;
                _pausedAt = DateTime.UtcNow;
            }
        }
    }
}

namespace Firebase.Analytics
{
    public sealed class FirebaseAnalytics : Java.Lang.Object
    {
        private static FirebaseAnalytics _instance;
        private readonly List<(string Name, Bundle Parameters)> _events = new List<(string, Bundle)>();

        private FirebaseAnalytics()
        {
        }

        public IReadOnlyList<(string Name, Bundle Parameters)> LoggedEvents => _events;

        public static FirebaseAnalytics GetInstance(Context context) => _instance ??= new FirebaseAnalytics();

        public void LogEvent(string name, Bundle parameters)
        {
            lock (_events)
            {
                _events.Add((name, parameters));
            }
        }
    }
}

namespace AuditApp.Android
{
    // The rating prompt: a dialog with the texts the app gives; "rate now" opens the app's store page, "skip" stops further prompts.
    public sealed class AndroidPlaystoreAudit
    {
        private const string Prefs = "auditapp";
        private string _later = "Later";
        private string _message = "Rate this app";
        private string _now = "Rate now";
        private string _skip = "No, thanks";
        private Activity _activity;

        private AndroidPlaystoreAudit()
        {
        }

        public static AndroidPlaystoreAudit Instance { get; } = new AndroidPlaystoreAudit();

        public void Run(Activity activity) => _activity = activity ?? throw new ArgumentNullException(nameof(activity));

        public void Localize(string laterButtonText, string message, string rateNowButtonText, string skipButtonText)
        {
            _later = laterButtonText;
            _message = message;
            _now = rateNowButtonText;
            _skip = skipButtonText;
        }

        public void ShowRateDialog()
        {
            var activity = _activity ?? throw new InvalidOperationException("Run(activity) was not called");
            var prefs = activity.GetSharedPreferences(Prefs, FileCreationMode.Private);
            if (prefs.GetBoolean("skipped", false))
            {
                return;
            }

            Launcher.Current.Screen.ShowDialog(new Dialog("Rate the app", null, _message, new[] { _now, _later, _skip }, answer =>
            {
                if (answer == _now)
                {
                    activity.StartActivity(new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + activity.PackageName)));
                }
                else if (answer == _skip)
                {
                    prefs.Edit().PutBoolean("skipped", true).Commit();
                }
            }, () => { }));
        }
    }
}

namespace FormsControls.Droid
{
    public static class Main
    {
        public static Context Context { get; private set; }

        public static void Init(Context activity) => Context = activity;
    }
}

namespace FFImageLoading.Forms.Platform
{
    public static class CachedImageRenderer
    {
        public static bool IsInitialized { get; private set; }

        public static bool? FastRenderers { get; private set; }

        public static void Init(bool? enableFastRenderer)
        {
            IsInitialized = true;
            FastRenderers = enableFastRenderer;
        }
    }
}

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        public static Context Context { get; private set; }

        public static bool IsInitialized => Context != null;

        public static void Init(Context context) => Context = context;
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }

        void Init(Activity activity, Bundle bundle);
    }

    // Follows the resumed activity once initialised, as the plugin does through the activity lifecycle callbacks.
    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivity();

        private sealed class CurrentActivity : ICurrentActivity
        {
            private bool _tracking;

            public Activity Activity { get; set; }

            public void Init(Activity activity, Bundle bundle)
            {
                Activity = activity;
                if (!_tracking)
                {
                    _tracking = true;
                    Launcher.ActivityResumed += a => Activity = a;
                }
            }
        }
    }
}

namespace Plugin.Permissions
{
    // Receives the results of the runtime permission requests, as the plugin's Android part does.
    public sealed class PermissionsImplementation
    {
        private readonly Dictionary<string, global::Android.Content.PM.Permission> _results = new Dictionary<string, global::Android.Content.PM.Permission>();

        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();

        public IReadOnlyDictionary<string, global::Android.Content.PM.Permission> Results => _results;

        public void OnRequestPermissionsResult(int requestCode, string[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            for (var i = 0; i < permissions.Length && i < grantResults.Length; i++)
            {
                _results[permissions[i]] = grantResults[i];
            }
        }
    }
}

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity ?? throw new ArgumentNullException(nameof(activity));
            Phone.Launcher.ActivityResumed -= OnResumed;
            Phone.Launcher.ActivityResumed += OnResumed;
        }

        private static void OnResumed(Activity activity) => CurrentActivity = activity;
    }
}
