/*
 * Hosts a slide-up bottom sheet that shows either the ride-options menu or the driver-info menu in
 * MainContainer, switching between them through ShowRideOptions and ShowRideInfo. Each switch
 * first records CurrentState, from which the dragger height and the background overlay are
 * derived, and then replaces the content. ReplaceContent calls the lifecycle hooks of the outgoing
 * and incoming views. While the sheet is on screen it listens for messages that resize the dragger
 * or the sheet. Each change of IsShown is broadcast as a BottomSheetMenuStateChangedMessage.
 */
using SlideOverKit;
using System.Collections.Generic;
using Taxi.DeviceFeature;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model.ServerModel;
using Taxi.Presentation.Main.DriverInfoBottomMenu;
using Taxi.Presentation.Main.RideOptionsBottomMenu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Main
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BottomSheetMenu : SlideMenuView
    {
        private readonly IMessenger _messanger;

        /// <summary>
        /// Stays at the enum's default value until a Show method runs, so the constructor derives
        /// its initial height and overlay from that default.
        /// </summary>
        private BottomSheetMenuState CurrentState;

        private View _currentView;

        private bool _isTabsVisible;

        public BottomSheetMenu(bool isTabsVisible)
        {
            InitializeComponent();
            _isTabsVisible = isTabsVisible;
            _messanger = new FormsMessenger();
            IsFullScreen = false;
            WidthRequest = DependencyService.Get<IScreenInfo>().GetSrceenSize().Width;
            // The sheet starts only as tall as the dragger for the current state, while
            // DraggerButtonHeight itself stays 0 until a Show method assigns it.
            HeightRequest = DraggerButtonHeightFor(CurrentState);
            MenuOrientations = MenuOrientation.VerticalUp;
            DraggerButtonHeight = 0;
            BackgroundColor = Color.Transparent;
            BackgroundViewColor = Color.Transparent;
            AnimationDurationMillisecond = 350;
            EnableBackgroundOverlay = IsBackgroundOverlayEnabled(CurrentState);
        }

        public override void OnAppearing()
        {
            base.OnAppearing();
            // Messages can arrive off the UI thread, so both handlers marshal their property
            // writes onto the main thread.
            _messanger.Subscribe<BottomSheetMenuDraggerButtonHeightMessage>(this, (sender, message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DraggerButtonHeight = message.DraggerButtonHeight;
                });
            });
            _messanger.Subscribe<BottomSheetMenuChangeHeightMessage>(this, (sender, message) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HeightRequest = message.Height;
                });
            });
        }

        public override void OnDisappearing()
        {
            base.OnDisappearing();
            _messanger.Unsubscribe<BottomSheetMenuDraggerButtonHeightMessage>(this);
            _messanger.Unsubscribe<BottomSheetMenuChangeHeightMessage>(this);
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == IsShownProperty.PropertyName)
            {
                // The message carries the negation of IsShown, so true is sent when the sheet has
                // just been hidden.
                _messanger.Send(new BottomSheetMenuStateChangedMessage(!IsShown));
            }
        }

        public void ShowRideOptions()
        {
            CurrentState = BottomSheetMenuState.RideOptions;
            DraggerButtonHeight = DraggerButtonHeightFor(CurrentState);
            EnableBackgroundOverlay = IsBackgroundOverlayEnabled(CurrentState);
            // If the ride-options menu is already showing, a reset message is sent instead of
            // building a new view, and the existing view keeps its instance.
            if (_currentView is MainBottomMenu)
            {
                _messanger.Send(new ResetRideOptionsMessage());
                return;
            }
            ReplaceContent(new MainBottomMenu());
        }

        public void ShowRideInfo(IList<OrderInfo> orders)
        {
            CurrentState = BottomSheetMenuState.RideInfo;
            DraggerButtonHeight = DraggerButtonHeightFor(CurrentState);
            EnableBackgroundOverlay = IsBackgroundOverlayEnabled(CurrentState);

            // An existing driver-info view is kept as it is, and the passed orders are not
            // forwarded to it, so later order updates must come through OnOrdersChanged.
            if (_currentView is DriverInfoBottomMenuView)
            {
                return;
            }

            ReplaceContent(new DriverInfoBottomMenuView(_isTabsVisible, orders));
        }

        public void OnOrdersChanged(IList<OrderInfo> orders)
        {
            // Order and tab updates are dropped when the sheet is not showing driver info.
            if (_currentView is DriverInfoBottomMenuView driverInfoBottomMenu)
            {
                driverInfoBottomMenu.OnOrdersChanged(orders);
            }
        }

        public void OnTabsVisibilityChanged(bool visible)
        {
            if (_currentView is DriverInfoBottomMenuView driverInfoBottomMenu)
            {
                driverInfoBottomMenu.OnTabsVisibilityChanged(visible);
            }
        }

        private void ReplaceContent(View view)
        {
            // The outgoing view gets OnDisappearing before it is detached, and the new view gets
            // OnAppearing only after it is set as the container's content. Views that do not
            // implement ILifecycleAwareView are swapped without any hooks.
            if (_currentView != null)
            {
                (_currentView as ILifecycleAwareView)?.OnDisappearing();
            }
            _currentView = view;
            MainContainer.Content = _currentView;
            (_currentView as ILifecycleAwareView)?.OnAppearing();
        }

        private int DraggerButtonHeightFor(BottomSheetMenuState state)
        {
            // Only RideInfo uses the driver-info dragger height; every other state falls back to
            // the main menu's height.
            if (state == BottomSheetMenuState.RideInfo)
            {
                return DriverInfoBottomMenuView.DraggerButtonHeight;
            }
            return MainBottomMenu.DraggerButtonHeight;
        }

        private bool IsBackgroundOverlayEnabled(BottomSheetMenuState state)
        {
            return state == BottomSheetMenuState.RideOptions;
        }
    }
}
