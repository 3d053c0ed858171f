using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Com.Adjust.Sdk;
using Plugin.CurrentActivity;
using Taxi.DeviceFeature;
using Taxi.Diagnostics;
using Xamarin.Forms;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

[assembly: Dependency(typeof(Taxi.Droid.Services.Version_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.PlatformType_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.ScreenInfo_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.DeviceInfoProvider_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.Analytics_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.AppRater_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.CustomTabs_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.NotificationSettingsProvider_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.SpecificPermissions_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.ResizeAssist_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.MainController_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.StreamGetter_Droid))]
[assembly: Dependency(typeof(Taxi.Droid.Services.PhoneDialer_Droid))]

namespace Taxi.Droid.Services
{
    // The services the shared code asks DependencyService for, on the running MainActivity.
    internal static class Current
    {
        public static MainActivity Activity => (MainActivity)CrossCurrentActivity.Current.Activity;
    }

    public class Version_Droid : IVersion
    {
        private static System.Version Version => typeof(MainActivity).Assembly.GetName().Version;

        public string GetVersion() => Version.ToString(3);

        public string GetBuild() => Version.Revision.ToString();
    }

    public class PlatformType_Droid : IPlatformType
    {
        public string GetPlatformType() => "&platform=android";
    }

    public class ScreenInfo_Droid : IScreenInfo
    {
        private static Android.Content.Res.DisplayMetrics Metrics => Android.App.Application.Context.Resources.DisplayMetrics;

        public ScreenSize GetSrceenSize() =>
            new ScreenSize((int)(Metrics.WidthPixels / Metrics.Density), (int)(Metrics.HeightPixels / Metrics.Density));

        public ScreenSize GetNativeScreenSize() => new ScreenSize(Metrics.WidthPixels, Metrics.HeightPixels);

        public SafeAreas GetSafeAreas() => new SafeAreas(0, 0);

        public bool IsIphoneX() => false;

        public bool IsScreenLocked() => false;

        public bool HasSafeAreas() => false;
    }

    public class DeviceInfoProvider_Droid : IDeviceInfoProvider
    {
        public string GetModelName() => Build.Model;
    }

    public class Analytics_Droid : IAnalytics
    {
        public void LogViewItemEvent(string eventType, string id)
        {
            var parameters = new Bundle();
            parameters.PutString("item_id", id);
            Current.Activity.FirebaseAnalyticsInstance.LogEvent(eventType, parameters);
        }

        public void TrackEvent(string eventName) => Adjust.TrackEvent(new AdjustEvent(eventName));

        public void TrackEventWithRevenue(string eventName, string revenue, string currency = "UAH") =>
            Adjust.TrackEvent(new AdjustEvent(eventName));
    }

    public class AppRater_Droid : IAppRater
    {
        public void PromptForRating() => AuditApp.Android.AndroidPlaystoreAudit.Instance.ShowRateDialog();
    }

    public class CustomTabs_Droid : ICustomTabs
    {
        public bool IsConnected() => Current.Activity.IsCustomTabsConnected;

        public Task<bool> OpenUrl(string url) =>
            Current.Activity.OpenCustomTab(new AndroidX.Browser.CustomTabs.CustomTabsIntent.Builder().Build(), Android.Net.Uri.Parse(url));
    }

    public class NotificationSettingsProvider_Droid : INotificationSettingsProvider
    {
        public Task<bool> IsNotificationsEnabled() => Task.FromResult(
            Current.Activity.CheckSelfPermission(Android.Manifest.Permission.PostNotifications) == Android.Content.PM.Permission.Granted);
    }

    public class SpecificPermissions_Droid : ISpecificPermissions
    {
        public Task<bool> RequestSiriPermission() => Task.FromResult(false);

        public Task<PermissionStatus> RequestNotificationsPermission() => Current.Activity.RequestNotificationPermission();

        public Task<bool> RequestTrackingPermission() => Task.FromResult(true);
    }

    public class ResizeAssist_Droid : IResizeAssist
    {
        public void StartResizeAssist() => Current.Activity.StartResizeAssist();

        public void StopResizeAssist() => Current.Activity.StopResizeAssist();
    }

    public class MainController_Droid : IMainController
    {
        public void Reload() => Current.Activity.Recreate();
    }

    public class StreamGetter_Droid : IStreamGetter
    {
        public Stream FromFile(string pathToFile) => File.OpenRead(pathToFile);
    }

    public class PhoneDialer_Droid : IPhoneDialer
    {
        public void DialNumber(string phone) =>
            Current.Activity.StartActivity(new Intent(Intent.ActionDial, Android.Net.Uri.Parse("tel:" + phone)));
    }
}
