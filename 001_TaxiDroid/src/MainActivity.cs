/*
 * Hosts the Xamarin.Forms application as the single-top launcher activity. OnCreate initialises
 * plugins, Forms and analytics, routes any link in the starting intent, then loads App; links that
 * arrive later through OnNewIntent take the same path. A Custom Tabs service is bound between
 * OnStart and OnStop, and its connection state is kept in IsCustomTabsConnected. A stored language
 * choice is applied in AttachBaseContext, and back presses on the main page need a confirming
 * second press. A notification permission request becomes a Task that OnRequestPermissionsResult
 * completes.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Widget;
using Android.Views;
using AndroidX.AppCompat.App;
using AndroidX.Browser.CustomTabs;
using Core;
using FormsControls.Droid;
using Java.Util;
using Plugin.Connectivity;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Com.Adjust.Sdk;
using AuditApp.Android;
using Android.Runtime;
using Firebase.Analytics;
using Plugin.CurrentActivity;
using Rg.Plugins.Popup;
using FFImageLoading.Forms.Platform;
using Taxi;
using Taxi.Droid;
using Taxi.Droid.CustomTabs;
using Taxi.Droid.DataAccess;
using Taxi.Droid.Globalization;
using Taxi.Extension;
using Taxi.Networking;
using Xamarin.Forms;
using Xamarin.Essentials;
using static Xamarin.Forms.Application;
using Platform = Xamarin.Essentials.Platform;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;
using View = Android.Views.View;
using Xamarin.Forms.Platform.Android;

namespace Taxi.Droid
{
     /// <summary>
     /// These filters send custom-scheme links for three hosts, plus verified https links under one
     /// path prefix, to this activity; CheckForDeepLink tells them apart by scheme alone.
     /// </summary>
     [IntentFilter(
                 new[] { Android.Content.Intent.ActionView },
                 DataScheme = "norvodex",
                 DataHost = "order",
                 Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }
                 )]
     [IntentFilter(
                 new[] { Android.Content.Intent.ActionView },
                 DataScheme = "norvodex",
                 DataHost = "promocode",
                 Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }
                 )]
    [IntentFilter(
                 new[] { Android.Content.Intent.ActionView },
                 DataScheme = "norvodex",
                 DataHost = "delivery",
                 Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable }
                 )]
     [IntentFilter(
                new string[] { Android.Content.Intent.ActionView },
                AutoVerify = true,
                DataScheme = "https",
                DataHost = "delivery.example",
                DataPathPrefix = "/restaurant",
                Categories = new string[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    [Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTop, Theme = "@style/MainTheme")]
    public class MainActivity : FormsAppCompatActivity, CustomTabActivityHelper.IConnectionCallback
    {
        private const string adjustToken = "YOUR_ADJUST_APP_TOKEN";
        private string adjustEnvironment = "production";
        // Lets OnRequestPermissionsResult recognise the answer to RequestNotificationPermission
        // among other permission results.
        private const int PostNotificationPermissionRequestCode = 789;
        // Armed by the first back press on the main page and cleared after 5 s or on resume; a
        // press while it is armed finishes the activity.
        private bool _backButtonPressed;
        private AndroidBug5497Workaround _resizeAssistent;
        private CustomTabActivityHelper _customTabActivityHelper;
        
        public FirebaseAnalytics FirebaseAnalyticsInstance { get; private set; }
        public bool IsCustomTabsConnected { get; private set; }

        // Pending result of the latest notification request; RequestNotificationPermission
        // replaces it each time, and TrySetPermissionResult completes it.
        private TaskCompletionSource<PermissionStatus> _runtimePermissionTcs;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            SetTheme(Resource.Style.MainTheme);
            base.OnCreate(savedInstanceState);

            Window?.SetSoftInputMode(SoftInput.AdjustResize);
            _resizeAssistent = new AndroidBug5497Workaround(this);

            AppCompatDelegate.DefaultNightMode = AppCompatDelegate.ModeNightNo;
            FirebaseAnalyticsInstance = FirebaseAnalytics.GetInstance(this);

            InitAppRater();
            // JSBridge.OpenSystemBrowser starts its intent from the activity registered here.
            CrossCurrentActivity.Current.Init(this, savedInstanceState);
            Rg.Plugins.Popup.Popup.Init(this);
            
            // Forms flags take effect only if set before Forms.Init.
            Forms.SetFlags("FastRenderers_Experimental");
            Forms.Init(this, savedInstanceState);
            Main.Init(this);

            CachedImageRenderer.Init(true);
            Platform.Init(this, savedInstanceState);

            // The starting intent's link reaches TaxiSession before App is constructed.
            CheckForDeepLink(Intent);

            LoadApplication(new App());
            
            // Created here and first bound in OnStart, which always follows OnCreate.
            _customTabActivityHelper = new CustomTabActivityHelper();
            _customTabActivityHelper.SetConnectionCallback(this);

            Adjust.OnCreate(new AdjustConfig(this, adjustToken, adjustEnvironment));
        }

        protected override void OnStart()
        {
            base.OnStart();
            _customTabActivityHelper.BindCustomTabsService(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
            Adjust.OnPause();
        }

        protected override void OnResume()
        {
            base.OnResume();
            _backButtonPressed = false;
            Adjust.OnResume();
        }

        protected override void OnStop()
        {
            base.OnStop();
            // The flag is cleared directly instead of waiting for OnCustomTabsDisconnected, so
            // callers never see a connection while stopped.
            _customTabActivityHelper.UnbindCustomTabsService(this);
            IsCustomTabsConnected = false;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Detaching the callback stops the helper from calling back into a destroyed activity.
            _customTabActivityHelper.SetConnectionCallback(null);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForDeepLink(intent);
        }

        // An intent with no data, such as a plain launcher start, does nothing. A custom-scheme
        // URI goes to ProcessDeepLink and an https URI to ProcessUniversalLink, and any other
        // scheme is ignored.
        private void CheckForDeepLink(Intent intent)
        {
            Android.Net.Uri uri = intent.Data;
            
            if (uri == null)
            {
                return;
            }
            
            if (uri.Scheme.Equals("norvodex"))
            {
                TaxiSession.Instance.ProcessDeepLink(uri.ToString());
                return;
            }

            if (uri.Scheme.Equals("https"))
            {
                TaxiSession.Instance.ProcessUniversalLink(uri.ToString());
            }
        }

        [Obsolete]
        public override void OnBackPressed()
        {
            // On the main page the first press only shows a toast and arms the flag, so leaving
            // takes two presses within 5000 ms; any other page uses the default back behaviour.
            if (App.IsMainpage)
            {
                if (_backButtonPressed)
                {
                    Finish();
                    return;
                }
                
                _backButtonPressed = true;
                Toast.MakeText(this, "ConfirmExit".Localize(), ToastLength.Short).Show();
                new Handler(Looper.MainLooper).PostDelayed(() =>
                {
                    _backButtonPressed = false;
                }, 5000);
                return;
            }

            base.OnBackPressed();
        }

        public override void OnRequestPermissionsResult(int requestCode,
            string[] permissions, Android.Content.PM.Permission[] grantResults)
        {
            // The permissions plugin receives every result first, whatever the request code.
            PermissionsImplementation.Current.
                OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
                // Only a single-permission answer to the notification request code completes the
                // pending task; other results are left to the plugin and the base class.
                if (requestCode == PostNotificationPermissionRequestCode && permissions.Length == 1 &&
                    permissions[0] == Android.Manifest.Permission.PostNotifications)
                {
                    TrySetPermissionResult(grantResults[0]);
                }
            }
        }

        private void TrySetPermissionResult(Android.Content.PM.Permission grantResult)
        {
            // Any grant value other than Denied counts as Granted. TrySetResult does nothing if
            // the task was already cancelled or completed, and a null source is skipped.
            if (_runtimePermissionTcs?.Task?.Status == System.Threading.Tasks.TaskStatus.Faulted)
            {
                return;
            }

            PermissionStatus permissionStatus = grantResult != Android.Content.PM.Permission.Denied ? PermissionStatus.Granted : PermissionStatus.Denied;
            _runtimePermissionTcs?.TrySetResult(permissionStatus);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Passes activity results on so the Custom Tabs helper can react to tabs it launched.
            _customTabActivityHelper.OnActivityResult(requestCode, resultCode, data);
        }

        // Runs before OnCreate. It starts from the device locale and replaces it only when a
        // stored "selectedLanguage" value, after the Locale extension, splits on '-' into exactly
        // two parts. For example "en-GB" gives language "en" and country "GB", while a one-part or
        // three-part value keeps the device locale.
        protected override void AttachBaseContext(Context @base)
        {
            Java.Util.Locale locale = Java.Util.Locale.Default;
            string language = locale.Language;
            string country = locale.Country;
            
            var storage = new UserDataStorage_Droid();
            string appLanguageCache = storage.GetItem("selectedLanguage");
            if (!string.IsNullOrEmpty(appLanguageCache))
            {
                var localizationParts = appLanguageCache.Locale()?.Split('-');
                if (localizationParts?.Length == 2)
                {
                    language = localizationParts[0];
                    country = localizationParts[1];
                }
            }
            
            base.AttachBaseContext( LocalizedContextWrapper.Wrap(@base, language, country));
        }

        // Both resize methods use the workaround object created in OnCreate, so they must not be
        // called before OnCreate has run.
        public void StartResizeAssist()
        {
            _resizeAssistent.StartAssist();
        }

        public void StopResizeAssist()
        {
            _resizeAssistent.StopAssist();
        }

        private void InitAppRater()
        {
            AndroidPlaystoreAudit.Instance.Run(this);
            AndroidPlaystoreAudit.Instance.Localize(GetString(Resource.String.RateLaterButtonText),
                GetString(Resource.String.RateMessage),
                GetString(Resource.String.RateNowButtonText),
                GetString(Resource.String.RateSkipButtonText));
        }

        // Returns the helper's task for opening the URI in a custom tab.
        public Task<bool> OpenCustomTab(CustomTabsIntent customTabsIntent, Android.Net.Uri uri)
        {
            return _customTabActivityHelper.OpenCustomTab(this, customTabsIntent, uri);
        }

        public void OnCustomTabsConnected()
        {
            // Set and cleared by the helper's connection callbacks, and cleared again in OnStop.
            IsCustomTabsConnected = true;
        }

        public void OnCustomTabsDisconnected()
        {
            IsCustomTabsConnected = false;
        }

        /// <summary>
        /// Requests the notification permission on Android 13+. On earlier versions reports it as granted.
        /// </summary>
        /// <returns></returns>
        public Task<PermissionStatus> RequestNotificationPermission()
        {
            // A still-pending earlier request is cancelled, so its awaiter sees cancellation
            // instead of hanging, and a fresh source replaces it.
            if (_runtimePermissionTcs != null && !_runtimePermissionTcs.Task.IsCompleted)
            {
                _runtimePermissionTcs.SetCanceled();
                _runtimePermissionTcs = null;
            }
            _runtimePermissionTcs = new TaskCompletionSource<PermissionStatus>();
            
            // When the system dialog is shown, the task completes later through
            // OnRequestPermissionsResult. On Android 13+ with the permission already held, it
            // completes as Granted at once.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Tiramisu && CheckSelfPermission(Android.Manifest.Permission.PostNotifications) != Android.Content.PM.Permission.Granted)
            {
                RequestPermissions(new[] { Android.Manifest.Permission.PostNotifications }, PostNotificationPermissionRequestCode);
            }
            else
            {
                _runtimePermissionTcs.TrySetResult(PermissionStatus.Granted);
            }
            return _runtimePermissionTcs.Task;
        }
    }
}
