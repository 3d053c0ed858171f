/*
 * Shows the ride-options bottom menu, binds it to its view model and works out the menu's height.
 * It sends that height in a message whenever the options list changes. OnAppearing must run before
 * OnDisappearing: the first initialises the view model and subscribes to messages, the second
 * unsubscribes and disposes it.
 */
using Taxi.Controls.Abstract;
using Taxi.DeviceFeature;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Main.RideOptionsBottomMenu
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainBottomMenu : AbsoluteLayout, ILifecycleAwareView
    {
        /// <summary>
        /// Fixed part of the height; each menu item adds 48 on top of it.
        /// </summary>
        public static readonly int DraggerButtonHeight = 226;

        private readonly MainBottomMenuViewModel _viewModel;
        private readonly IScreenInfo _screenInfo;
        private readonly IMessenger _messenger;

        public MainBottomMenu()
        {
            InitializeComponent();

            _screenInfo = DependencyService.Get<IScreenInfo>();
            _messenger = new FormsMessenger();

            BindingContext = _viewModel = new MainBottomMenuViewModel();

            // Sent once at construction; MenuItems may still be empty here, giving 226 plus the
            // bottom inset.
            RequestBottomSheetHeightUpdate();
            RideOptionsListView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(RideOptionsListView.ItemsSource))
                {
                    RequestBottomSheetHeightUpdate();
                }
            };
        }

        public void OnAppearing()
        {
            _viewModel.Init();
            // Subscriptions are keyed on this instance, so OnDisappearing can remove exactly
            // these.
            _messenger.Subscribe<RideOptionsListChangedMessage>(this, (sender, message) =>
            {
                RequestBottomSheetHeightUpdate();
            });
            _messenger.Subscribe<ShowTimePickerMessage>(this, (sender, message) =>
            {
                // Focus is queued on the main thread because UI calls must run there.
                Device.BeginInvokeOnMainThread(() =>
                {
                    TimePickerControl.Focus();
                });
            });
        }

        public void OnDisappearing()
        {
            _messenger.Unsubscribe<ShowTimePickerMessage>(this);
            _messenger.Unsubscribe<RideOptionsListChangedMessage>(this);
            _viewModel.Dispose();
        }

        private double CalculateMenuHeight()
        {
            var menuItemsCount = _viewModel?.MenuItems?.Count ?? 0;
            var safeAreas = _screenInfo.GetSafeAreas();
            // Falls back to 10 when there is no inset: 3 items with inset 0 gives 226 + 144 + 10 =
            // 380.
            var bottomSafeArea = safeAreas.Bottom > 0 ? safeAreas.Bottom : 10;
            return DraggerButtonHeight + (48 * menuItemsCount) + bottomSafeArea;

        }

        public void OnTimeClicked()
        {
            // Passes the first menu item to the view model's click handler.
            _viewModel.OnMenuItemClicked(_viewModel.MenuItems[0]);
        }

        void RequestBottomSheetHeightUpdate()
        {
            _messenger.Send(new BottomSheetMenuChangeHeightMessage(CalculateMenuHeight()));
        }
    }
}
