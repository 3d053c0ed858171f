using System;
using System.Threading;
using System.Threading.Tasks;
using Taxi.Extension;
using Taxi.Resx;
using Taxi.Views;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Taxi.Helpers;
using Taxi.Model;
using Plugin.Connectivity.Abstractions;
using Plugin.Connectivity;
using AnimationNavigationPage = FormsControls.Base.AnimationNavigationPage;
using System.Net.Http;
using FFImageLoading.Forms;
using FFImageLoading;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Polly;

namespace Taxi
{
    public partial class App : Application
    {
        private bool _noConnectionPagePresent;
        private readonly IConnectivity _connectivity;
        private CancellationTokenSource _cts;
        public static bool DeliveryPageVisited { get; set; }

        public App()
		{
			InitializeComponent();
            InitLanguage();
			_connectivity = CrossConnectivity.Current;
            MainPage = new AnimationNavigationPage(new LoadingPage()) { EnableInteractivePopGesture = false };
            NavigationPage.SetHasNavigationBar(MainPage, false);
		}

        public static void SetLightBarTextColor()
        {
            ((NavigationPage)Current.MainPage).BarTextColor = Color.White;
        }

        public static void SetDarkBarTextColor()
        {
            ((NavigationPage)Current.MainPage).BarTextColor = Color.Black;
        }

        protected override async void OnStart()
        {
#if DEBUG
            AppCenter.Start("ios={ios-app-secret};" +
                "android={android-app-secret};",
            typeof(Analytics), typeof(Crashes));
#else
            AppCenter.Start("ios={ios-app-secret};" +
                "android={android-app-secret};",
            typeof(Analytics), typeof(Crashes));
#endif
            OnAppLifecycleEvent(AppLifecycleEvent.Resume);
            _connectivity.ConnectivityChanged += OnConnectionChanged;

            _cts = new CancellationTokenSource();
            await TryCheckConnectionOnResume(_cts.Token);
        }

        protected override async void OnResume()
        {
            OnAppLifecycleEvent(AppLifecycleEvent.Resume);

            MessagingCenter.Send<App>(this, MessageKeys.AppOnResume);

            _connectivity.ConnectivityChanged += OnConnectionChanged;

            _cts = new CancellationTokenSource();
            await TryCheckConnectionOnResume(_cts.Token);
        }

        protected override void OnSleep()
        {
            OnAppLifecycleEvent(AppLifecycleEvent.Sleep);

            MessagingCenter.Send<App>(this, MessageKeys.AppOnSleep);

            _cts?.Cancel(false);
            _connectivity.ConnectivityChanged -= OnConnectionChanged;

            if (Plugin.Geolocator.CrossGeolocator.Current.IsListening)
            {
                Plugin.Geolocator.CrossGeolocator.Current.StopListeningAsync();     
            }
        }

        void OnAppLifecycleEvent(AppLifecycleEvent appLifecycleEvent)
        {
            var pages = Current.MainPage.Navigation.NavigationStack;
            if (pages.Count > 0)
            {
                var pagesCount = pages.Count;
                for (var i = 0; i < pagesCount; i++)
                {
                    if (pages[i] is IAppLifecycleAwarePage page)
                    {
                        switch (appLifecycleEvent)
                        {
                            case AppLifecycleEvent.Resume:
                                page.OnAppResume();
                                break;

                            case AppLifecycleEvent.Sleep:
                                page.OnAppSleep();
                                break;
                        }
                    }
                }
            }
        }

        void InitLanguage()
        {
            Language defLanguage = Language.Russian;

            if (SettingsManager.Instance.Language == Language.Unknown)
            {
                Language locLanguage = L10n.DeviceLocale().FromLocale();  
                SettingsManager.Instance.Language = locLanguage == Language.Unknown ? defLanguage : locLanguage;
            }

            L10n.SetLocale(SettingsManager.Instance.Locale);
        }


        private async void OnConnectionChanged(object sender, ConnectivityChangedEventArgs e)
        {
            await Task.Delay(3000);
            
            if (_connectivity.IsConnected == e.IsConnected)
            {
                await OnConnectionUpdated(e.IsConnected);
            }
        }

        private async Task OnConnectionUpdated(bool connected)
        {
            MessagingCenter.Send<App, bool>(this, MessageKeys.ConnectionStatusChanged, connected);

            if (connected)
            {
                if (!_noConnectionPagePresent)
                    return;

                await DismissNoConnectionPage();
            }
            else
            {
                if (_noConnectionPagePresent)
                    return;

                await ShowNoConnectionPage();
            }
        }

        private async Task TryCheckConnectionOnResume(CancellationToken token)
        {
            try
            {
                await Task.Delay(3000, token);
                await OnConnectionUpdated(_connectivity.IsConnected);
            }
            catch (TaskCanceledException)
            {
            }
        }

        private async Task ShowNoConnectionPage()
        {
            // Set before the push, so a second check while it runs pushes no second page.
            _noConnectionPagePresent = true;
            await MainPage.Navigation.PushPopupAsync(
                new MessagePage(AppResources.NoConnectionMessage), true);
        }

        private async Task DismissNoConnectionPage()
        {
            await MainPage.Navigation.PopPopupAsync(true);
            _noConnectionPagePresent = false;
        }
        
        public static bool IsMainpage { get; set; }
        
        public static bool IsAzerVersion => false;
        
    }
}
