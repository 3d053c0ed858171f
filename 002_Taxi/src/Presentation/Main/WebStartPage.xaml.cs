/*
 * Hosts a web-based map together with native overlays: a header, an address view, an optional tabs
 * strip, an add-ride button and two slide menus (a bottom sheet for ride options and driver info,
 * and a side settings menu). The page's bindable flags are bound to view-model properties. The
 * OnPropertyChanged override turns each flag change into a menu or popup action. Script requests
 * arrive through MessagingCenter and FormsMessenger and are run on the web view on the main
 * thread, while web view callbacks (map moved, widget visibility, pay window) go back to the view
 * model. Layout handlers keep the add-ride button below the header and lift the address view and
 * map as the bottom sheet is dragged. The settings menu is added only after a one-second delay, so
 * code that reads SettingsMenu must allow for it being absent.
 */
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FormsControls.Base;
using Taxi.Controls;
using Taxi.Controls.StartPage;
using Taxi.DeviceFeature;
using Taxi.Helpers;
using Taxi.Messaging;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Networking;
using Taxi.Presentation.Main.DriverInfoBottomMenu;
using Taxi.Presentation.Main.RideOptionsBottomMenu;
using Taxi.Presentation.Main.SettingsSideMenu;
using SlideOverKit;
using Taxi.Messaging.messages;
using Xamarin.Forms;
using Taxi.Views;

namespace Taxi.Presentation.Main
{
    public partial class WebStartPage : MenuContainerPage, IAnimationPage, IAppLifecycleAwarePage
    {
        /// <summary>
        /// Keys under which the slide menus are registered with AddSlideMenu and later found by
        /// ShowMenu, HideMenu and GetSlideMenu; registration and lookup must use the same key.
        /// </summary>
        private const string BottomSheetMenuKey = "BottomSheetMenuKey";
        private const string SettingsMenuKey = "SettingsMenuKey";

        private readonly WebStartPageViewModel _viewModel;
        private readonly IMessenger _messenger;
        private readonly TaxiSession _session;
        private readonly IScreenInfo _screenInfo;

        /// <summary>
        /// Popup currently pushed by ShowAdditionalRidePopup, or null when none is open; both show
        /// and hide use it as their guard.
        /// </summary>
        private AddCarPopup _addCarPopup;
        /// <summary>
        /// Y just below the header plus 16 units of spacing; it is recomputed whenever the header's
        /// height, Y or translation changes. It serves as the add-ride button's vertical offset and
        /// as the reference for the address view distance.
        /// </summary>
        private double _menuButtonBottomY;
        /// <summary>
        /// How far the address view may travel upward before it meets the button area, computed as
        /// AddressView.Y - _menuButtonBottomY - 12; for example, 300 - 100 - 12 gives 188.
        /// </summary>
        private double _distanceBetweenAddressViewAndMenuButton;
        /// <summary>
        /// Screen height read once in the constructor; used for the small-screen layout and for the
        /// bottom sheet drag math.
        /// </summary>
        private readonly double _screenHeight;
        /// <summary>
        /// Translation last applied to the address view and web view while the sheet moves; reset
        /// to 0 when the sheet hides.
        /// </summary>
        private double _lastMenuTranslation;

        /// <summary>
        /// These bindable properties mirror view-model state through the bindings set in the
        /// constructor, and OnPropertyChanged reacts to their changes.
        /// </summary>
        public static readonly BindableProperty OrderItemsProperty = BindableProperty.Create(nameof(OrderItems), typeof(IList<OrderInfo>), typeof(WebStartPage), null, BindingMode.OneWay);
        public static readonly BindableProperty IsAdditionalRidePopupVisibleProperty = BindableProperty.Create(nameof(IsAdditionalRidePopupVisible), typeof(bool), typeof(WebStartPage), false, BindingMode.OneWay);

        /// <summary>
        /// Bound TwoWay to ShowSettings, so the page can write the settings menu's real state back
        /// to the view model.
        /// </summary>
        public static readonly BindableProperty IsSettingsMenuVisibleProperty = BindableProperty.Create(nameof(IsSettingsMenuVisible), typeof(bool), typeof(WebStartPage), false, BindingMode.OneWay);
        public static readonly BindableProperty IsRideSettingsMenuVisibleProperty = BindableProperty.Create(nameof(IsRideSettingsMenuVisible), typeof(bool), typeof(WebStartPage), false, BindingMode.OneWay);
        public static readonly BindableProperty IsDriverInfoMenuVisibleProperty = BindableProperty.Create(nameof(IsDriverInfoMenuVisible), typeof(bool), typeof(WebStartPage), false, BindingMode.OneWay);

        /// <summary>
        /// A new animation object is built on each read; the page slides in from the bottom at
        /// medium duration.
        /// </summary>
        public IPageAnimation PageAnimation => new SlidePageAnimation
        {
            Duration = AnimationDuration.Medium,
            Subtype = AnimationSubtype.FromBottom
        };

        public WebStartPage(string generalInfo = "")
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            // Web view callbacks are registered before the view model exists, but each one reaches
            // _viewModel only when the web view invokes it later.
            LocalWebView.RegisterAction(OnMapMoved);
            LocalWebView.RegisterTopNativeButtonsVisibilityCallback(OnTopNativeButtonsVisibilityChanged);
            LocalWebView.RegisterTopNativeWidgetsVisibilityCallback(OnTopNativeWidgetsVisibilityChanged);
            LocalWebView.RegisterOpenPayWindowAction(OnOpenPayWindow);
            // BindingContext has to be set before the SetBinding calls below, because their paths
            // resolve against this view model.
            BindingContext = _viewModel = new WebStartPageViewModel(null, generalInfo);

            _session = Core.Singletone<TaxiSession>.Instance;
            _messenger = new FormsMessenger();
            _screenInfo = DependencyService.Get<IScreenInfo>();
            // _screenHeight feeds both the small-screen check just below and
            // OnRideSettingsMenuMoved.
            _screenHeight = _screenInfo.GetSrceenSize().Height;

            //Receiving the evaluating javascript message from view model to this page and then pass the script
            MessagingCenter.Subscribe<WebStartPageViewModel, string>(this, MessageKeys.EvaluateJavaScript, (sender, script) =>
            {
                EvaluateJavaScriptFromMessageCenter(script);
            }, null);

            // The driver info view model uses the same message key, and both subscriptions share
            // one handler that marshals to the main thread.
            MessagingCenter.Subscribe<DriverInfoBottomMenuViewModel, string>(this, MessageKeys.EvaluateJavaScript, (sender, script) =>
            {
                EvaluateJavaScriptFromMessageCenter(script);
            }, null);

            // On screens 640 units tall or less, the add-ride button becomes 38x38; a corner
            // radius of 19, half its size, makes it round.
            if (_screenHeight <= 640)
            {
                AbsoluteLayout.SetLayoutBounds(AddAnotherRideButton, new Rectangle(0, 0, 38, 38));
                AbsoluteLayout.SetLayoutFlags(AddAnotherRideButton, AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.XProportional);
                AddAnotherRideButton.CornerRadius = 19;
            }

            //Adding bottom sheet (order) menu
            var bottomSheetMenu = new BottomSheetMenu(TabsViewContainer.IsVisible);
            // When the sheet hides, OnBottomSheetStateChanged resets the stored translation.
            bottomSheetMenu.IsShownChanged += OnBottomSheetStateChanged;
            AddSlideMenu(BottomSheetMenuKey, bottomSheetMenu);

            //Delay for preventing menu loading simultaneously with pages (for improve ui performance)
            Device.BeginInvokeOnMainThread(async () =>
            {
                await Task.Delay(TimeSpan.FromMilliseconds(1000));
        
                // Until this delayed block runs, nothing is registered under SettingsMenuKey,
                // which the settings branch of OnPropertyChanged checks for.
                var menu = new MainSideMenu();
                menu.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == SlideMenuView.IsShownProperty.PropertyName)
                    {
                        // Copying IsShown into IsSettingsMenuVisible flows through the TwoWay
                        // binding into ShowSettings, so opening or closing the menu by gesture
                        // keeps the view model in step.
                        IsSettingsMenuVisible = (sender as SlideMenuView).IsShown;
                    }
                };
                AddSlideMenu(SettingsMenuKey, menu);
            });

            //Storing the distance value between the top menu and the 'addCar' button
            //in order to place the button below the top menu even if the menu height has changed
            HeaderView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == HeightProperty.PropertyName ||
                e.PropertyName == YProperty.PropertyName ||
                e.PropertyName == TranslationYProperty.PropertyName)
                {
                    // Example: header Y 20, TranslationY 0 and Height 60 give 20 + 0 + 60 + 16 =
                    // 96 as the button's offset.
                    _menuButtonBottomY = HeaderView.Y + HeaderView.TranslationY + HeaderView.Height + 16;
                    UpdateAddAnotherRideButtonPosition(_menuButtonBottomY);
                }
            };

            AddressView.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == YProperty.PropertyName)
                {
                    // Recomputed only when the address view's Y changes, so it uses whatever
                    // _menuButtonBottomY held at that moment.
                    _distanceBetweenAddressViewAndMenuButton = AddressView.Y - _menuButtonBottomY - 12;
                }
            };

            TabsViewContainer.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == VisualElement.IsVisibleProperty.PropertyName)
                {
                    // The bottom sheet is told about the new tabs visibility first, then the page
                    // layout is redone for it.
                    BottomSheetMenu.OnTabsVisibilityChanged(TabsViewContainer.IsVisible);
                    UpdateTabsView();
                }
            };

            // Applies the layout once for the tabs visibility the page starts with.
            UpdateTabsView();

            // The settings and popup flags are TwoWay so the page can push false back when a menu
            // or popup closes on its own; the other flags only follow the view model.
            this.SetBinding(IsSettingsMenuVisibleProperty, nameof(_viewModel.ShowSettings), BindingMode.TwoWay);
            this.SetBinding(IsRideSettingsMenuVisibleProperty, nameof(_viewModel.IsNoActiveOrder));
            this.SetBinding(IsDriverInfoMenuVisibleProperty, nameof(_viewModel.IsDriverInfoVisible));
            this.SetBinding(OrderItemsProperty, nameof(_viewModel.Orders));
            this.SetBinding(IsAdditionalRidePopupVisibleProperty, nameof(_viewModel.ShowAdditionalRidePopup), BindingMode.TwoWay);

            //Receiving the 'BottomSheetMenuExpandMessage' from anywhere in the app
            _messenger.Subscribe<BottomSheetMenuExpandMessage>(this, (sender, args) =>
            {
                // The message may arrive off the UI thread, so the work is marshalled to the main
                // thread; ShowBottomSheetMenu adds its own Android delay.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await ShowBottomSheetMenu();
                });
            });

            //Receiving the 'BottomSheetMenuCollapseMessage' from anywhere in the app
            _messenger.Subscribe<BottomSheetMenuCollapseMessage>(this, (sender, args) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HideBottomSheetMenu();
                });
            });

            //Receiving the 'EvaluateJavaScriptMessage' from anywhere in the app
            _messenger.Subscribe<EvaluateJavaScriptMessage>(this, (sender, message) =>
            {
                // Only the script is passed on; EvaluateJavaScriptFromMessageCenter handles the
                // switch to the main thread.
                EvaluateJavaScriptFromMessageCenter(message.Script);
            });
        }

        /// <summary>
        /// Both menus are looked up by key on every access rather than cached.
        /// </summary>
        private MainSideMenu SettingsMenu => GetSlideMenu<MainSideMenu>(SettingsMenuKey);
        private BottomSheetMenu BottomSheetMenu => GetSlideMenu<BottomSheetMenu>(BottomSheetMenuKey);

        public IList<OrderInfo> OrderItems
        {
            get { return (IList<OrderInfo>)GetValue(OrderItemsProperty); }
            set
            {
                // For the list, == compares references, so a new list instance with the same items
                // still passes and triggers the bottom sheet update.
                if (OrderItems == value) return;
                SetValue(OrderItemsProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsSettingsMenuVisible
        {
            get { return (bool)GetValue(IsSettingsMenuVisibleProperty); }
            set
            {
                if (IsSettingsMenuVisible == value) return;
                SetValue(IsSettingsMenuVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsRideSettingsMenuVisible
        {
            get { return (bool)GetValue(IsRideSettingsMenuVisibleProperty); }
            set
            {
                if (IsRideSettingsMenuVisible == value) return;
                SetValue(IsRideSettingsMenuVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsDriverInfoMenuVisible
        {
            get { return (bool)GetValue(IsDriverInfoMenuVisibleProperty); }
            set
            {
                if (IsDriverInfoMenuVisible == value) return;
                SetValue(IsDriverInfoMenuVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        public bool IsAdditionalRidePopupVisible
        {
            get { return (bool)GetValue(IsAdditionalRidePopupVisibleProperty); }
            set
            {
                if (IsAdditionalRidePopupVisible == value) return;
                SetValue(IsAdditionalRidePopupVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The hide-menu subscription exists only while the page is on screen; OnDisappearing
            // removes it under the same key and type.
            App.IsMainpage = true;
            UpdateStatusBarTextColor();
            _viewModel.OnAppearing();
            MessagingCenter.Subscribe<MainBottomMenuViewModel>(this, MessageKeys.HideMainBottomMenu, sender =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    HideBottomSheetMenu();
                });
            });

            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android, the keyboard resize assist is stopped whenever this page appears.
                DependencyService.Get<IResizeAssist>().StopResizeAssist();
            }
        }

        protected override void OnDisappearing()
        {
            _viewModel.OnDisappearing();
            MessagingCenter.Unsubscribe<MainBottomMenuViewModel>(this, MessageKeys.HideMainBottomMenu);
            // Dark status bar text is restored on leaving, whatever the tabs state, and
            // UpdateStatusBarTextColor sets it again on return.
            App.SetDarkBarTextColor();
            base.OnDisappearing();
        }

        public void OnAppResume()
        {
            _viewModel.OnAppResume();

            if ( Device.RuntimePlatform == Device.Android )
            {
                // On Android, JavaScript is turned back on at resume and off at sleep; the
                // null-conditional call does nothing when no handler is attached.
                LocalWebView.AllowJavaScript?.Invoke(true);
            }
        }

        public void OnAppSleep()
        {
            _viewModel.OnAppSleep();

            if (Device.RuntimePlatform == Device.Android)
            {
                LocalWebView.AllowJavaScript?.Invoke(false);
            }
        }


        /// <summary>
        /// Central dispatcher for the bindable flags. Each branch handles one property and returns,
        /// so at most one menu or popup action runs per change.
        /// </summary>
        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == OrderItemsProperty.PropertyName)
            {
                // Passes the new order list straight to the bottom sheet, which may receive null
                // when the view model has no orders.
                BottomSheetMenu.OnOrdersChanged(OrderItems);
                return;
            }

            if (propertyName == IsAdditionalRidePopupVisibleProperty.PropertyName)
            {
                if (IsAdditionalRidePopupVisible)
                {
                    // Show and hide are both guarded by _addCarPopup, so a repeated true or false
                    // does nothing.
                    ShowAdditionalRidePopup();
                }
                else
                {
                    HideAdditionalRidePopup();
                }
                return;
            }

            if (propertyName == IsRideSettingsMenuVisibleProperty.PropertyName)
            {
                if (IsRideSettingsMenuVisible)
                {
                    BottomSheetMenu.ShowRideOptions();
                    // PositionChanged is subscribed while ride options are shown and removed when
                    // they hide, so drag tracking runs only in that mode.
                    BottomSheetMenu.PositionChanged += OnRideSettingsMenuMoved;

                    // ShowOnBoarding sets the session flag itself, so the hint plays at most once
                    // per session state.
                    if (!_session.IsOnboardingV12Complete) ShowOnBoarding();
                }
                else
                {
                    // With ride options hidden, the dragger height goes to 0 before the sheet
                    // collapses; the sheet is collapsed in both branches.
                    BottomSheetMenu.DraggerButtonHeight = 0;
                    BottomSheetMenu.PositionChanged -= OnRideSettingsMenuMoved;
                }
                HideBottomSheetMenu();
                return;
            }

            if (propertyName == IsDriverInfoMenuVisibleProperty.PropertyName)
            {
                if (IsDriverInfoMenuVisible)
                {
                    BottomSheetMenu.ShowRideInfo(OrderItems);
                    // Driver info is shown, and the sheet is briefly expanded for 2 seconds and
                    // then collapsed, unless any order awaits feedback; a null order list skips
                    // the peek.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (OrderItems != null)
                        {
                            if (!OrderItems.Any(x => x.CurrentStatus == UserStatus.OrderRequiresFeedback))
                            {
                                await ShowBottomSheetMenu();
                                await Task.Delay(TimeSpan.FromSeconds(2));
                                HideBottomSheetMenu();
                            }
                        }
                    });
                }
                else if (!IsRideSettingsMenuVisible)
                {
                    // The sheet is collapsed only when ride options are not showing, so hiding
                    // driver info does not close the ride options sheet.
                    BottomSheetMenu.DraggerButtonHeight = 0;
                    HideBottomSheetMenu();
                }
            }
            else if (propertyName == IsSettingsMenuVisibleProperty.PropertyName)
            {
                // Menu not yet added or already hidden falls through and forces ShowSettings back to
                // false, keeping the bound value consistent with what is on screen. A shown menu is
                // hidden only when the flag asks for it, not when the user has just opened it.
                if (IsSettingsMenuVisible && SettingsMenu != null && !SettingsMenu.GetIsShown())
                {
                    OnShowMenu();
                    return;
                }
                else if (SettingsMenu != null && SettingsMenu.GetIsShown())
                {
                    if (!IsSettingsMenuVisible) OnHideMenu();
                    return;
                }
                _viewModel.ShowSettings = false;
            }
        }

        /// <summary>
        /// Expects "latitude;longitude", for example "55.75;37.61" giving Latitude 55.75 and
        /// Longitude 37.61; a string without a ';' makes values[1] throw. Accuracy is fixed at 1.
        /// </summary>
        private void OnMapMoved(string coordinates)
        {
            var values = coordinates.Split(';');
            var latitude = values[0];
            var longitude = values[1];

            var position = new Position
            {
                Latitude = CultureHelper.StringToDouble(latitude),
                Longitude = CultureHelper.StringToDouble(longitude),
                Accuracy = 1
            };

            _viewModel.OnMapMoved(position);
        }

        private void OnTopNativeButtonsVisibilityChanged(bool show)
        {
            _viewModel.SetTopNativeButtonsVisibility(show);
        }

        private void OnTopNativeWidgetsVisibilityChanged(bool show)
        {
            _viewModel.SetTopNativeWidgetsVisibility(show);
        }

        /// <summary>
        /// Every script path ends here; the call is dispatched to the main thread because the web
        /// view is a UI element.
        /// </summary>
        private void EvaluateJavaScriptFromMessageCenter(string script)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                LocalWebView.EvaluateJavaScript(script);
            });
        }

        /// <summary>
        /// Tells the view model that the web view has finished a navigation.
        /// </summary>
        private void OnLoadingFinished(object sender, WebNavigatedEventArgs args)
        {
            _viewModel.OnWebViewLoadingFinished();
        }

        /// <summary>
        /// rect is the sheet's current frame. The handler returns early when the sheet, the address
        /// view and the header area together fill the screen; for example, 400 + 200 + 100 + 16 =
        /// 716 is below a screen of 800 with no tabs, so it proceeds.
        /// </summary>
        private void OnRideSettingsMenuMoved(Rectangle rect)
        {
            //Do nothing if small screen
            var tabsControlHeight = TabsViewContainer.IsVisible ? TabsViewContainer.Height : 0;
            if (BottomSheetMenu.Height + AddressView.Height + _menuButtonBottomY + 16 >= _screenHeight - tabsControlHeight) return;

            // Distance the sheet top has risen above its collapsed line (screen height minus
            // dragger), taken as a fraction of its full travel. Example: screen 800, dragger 40,
            // sheet 440, Top 560 gives 200 / 400 = 0.5, so the translation is half the stored
            // distance, upward.
            var menuMovedDistance = _screenHeight - BottomSheetMenu.DraggerButtonHeight - rect.Top;
            var menuPercentageMoved = menuMovedDistance / (BottomSheetMenu.Height - BottomSheetMenu.DraggerButtonHeight);
            if (menuMovedDistance > 0)
            {
                // The views move only while the gap between the sheet top and the button area
                // exceeds the address view height plus 16; otherwise the last translation is left
                // as it is.
                if (rect.Top - _menuButtonBottomY > AddressView.Height + 16)
                {
                    var translation = -menuPercentageMoved * _distanceBetweenAddressViewAndMenuButton;
                    //Handling a situation when the 'BottomSheetMenu' moves to its middle point or to the top.
                    //In this case instead moving 'AddressView' with animation, it will be moved without it,
                    //so no need to start a new animation and menu and AddressView will be moved together.
                    if (Math.Abs(Math.Abs(_lastMenuTranslation) - Math.Abs(translation)) < 10)
                    {
                        AddressView.TranslationY = translation;
                        LocalWebView.TranslationY = translation;
                    }
                    else
                    {
                        AddressView.TranslateTo(0, translation, (uint)BottomSheetMenu.AnimationDurationMillisecond, Easing.Linear);
                        LocalWebView.TranslateTo(0, translation, (uint)BottomSheetMenu.AnimationDurationMillisecond, Easing.Linear);
                    }
                    _lastMenuTranslation = translation;
                }
            }
            else
            {
                // At or below the collapsed line, both views animate back to their resting
                // position.
                AddressView.TranslateTo(0, 0, (uint)BottomSheetMenu.AnimationDurationMillisecond, Easing.Linear);
                LocalWebView.TranslateTo(0, 0, (uint)BottomSheetMenu.AnimationDurationMillisecond, Easing.Linear);
            }
        }

        private void OnBottomSheetStateChanged(bool isShown)
        {
            // Resetting to 0 makes the next drag compare against the resting position and animate
            // rather than jump.
            if (!isShown) _lastMenuTranslation = 0;
        }

        private void OnShowMenu()
        {
            ShowMenu(SettingsMenuKey);
        }

        private void OnHideMenu()
        {
            HideMenu(SettingsMenuKey);
        }

        /// <summary>
        /// On Android, showing the sheet waits 500 ms first.
        /// </summary>
        private async Task ShowBottomSheetMenu()
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                await Task.Delay(500);
            }
            ShowMenu(BottomSheetMenuKey);
        }

        private void HideBottomSheetMenu()
        {
            HideMenu(BottomSheetMenuKey);
        }

        /// <summary>
        /// The popup is pushed through the Rg popup service; its Close event leads back to
        /// HideAdditionalRidePopup.
        /// </summary>
        private async void ShowAdditionalRidePopup()
        {
            //Prevent opening additional popup window if it's already opened
            if (_addCarPopup != null) return;

            _addCarPopup = new AddCarPopup();
            _addCarPopup.Close += OnCloseAdditionalRidePopup;
            await PopupNavigation.Instance.PushAsync(_addCarPopup);
        }

        private void OnCloseAdditionalRidePopup(object sender, EventArgs args)
        {
            HideAdditionalRidePopup();
        }

        private async void HideAdditionalRidePopup()
        {
            //Prevent hiding additional popup window if it's already closed
            if (_addCarPopup == null) return;

            // The field is cleared before awaiting the pop, so a re-entrant call returns at the
            // guard.
            _addCarPopup.Close -= OnCloseAdditionalRidePopup;
            _addCarPopup = null;

            // PopAsync removes the top popup on the stack, and it runs only when the stack is not
            // empty.
            if (PopupNavigation.Instance.PopupStack.Count > 0)
            {
                await PopupNavigation.Instance.PopAsync();
            }
            // Setting the flag to false calls HideAdditionalRidePopup again, which returns at once
            // since the field is null; the TwoWay binding passes false to ShowAdditionalRidePopup
            // on the view model.
            IsAdditionalRidePopupVisible = false;
        }

        /// <summary>
        /// The parameter is used as the Y offset, and X follows the header's left margin so the
        /// button lines up with it.
        /// </summary>
        private void UpdateAddAnotherRideButtonPosition(double translation)
        {
            AddAnotherRideButton.TranslationY = translation;
            AddAnotherRideButton.TranslationX = HeaderView.Margin.Left;
        }

        /// <summary>
        /// The session flag is set before the animation runs. After 1 s on iOS or 2.5 s elsewhere,
        /// the sheet slides up 106 units over 350 ms, holds for 2.5 s, then slides back.
        /// </summary>
        private void ShowOnBoarding()
        {
            _session.IsOnboardingV12Complete = true;
            Device.BeginInvokeOnMainThread(async() =>
            {
                await Task.Delay(TimeSpan.FromSeconds(Device.RuntimePlatform == Device.iOS ? 1 : 2.5));
                await BottomSheetMenu.TranslateTo(0, -106, 350, Easing.Linear);
                await Task.Delay(TimeSpan.FromSeconds(2.5));
                await BottomSheetMenu.TranslateTo(0, 0, 350, Easing.SinIn);
            });
        }

        /// <summary>
        /// With tabs visible, the container height is the safe-area top plus the TabsViewHeight
        /// resource (for example, 20 + 50 = 70), and the main content's top margin is set to match.
        /// The header moves down by 44 minus the HeaderViewMargin top. Both resources must exist
        /// with those types, or the casts throw.
        /// </summary>
        private void UpdateTabsView()
        {
            var safeAreaTop = _screenInfo.GetSafeAreas().Top;
            var tabsControlHeight = (double)Application.Current.Resources["TabsViewHeight"];
            var containerHeight = safeAreaTop + tabsControlHeight;

            if (TabsViewContainer.IsVisible)
            {
                AbsoluteLayout.SetLayoutBounds(TabsViewContainer, new Rectangle(0, 0, 1, containerHeight));
                AbsoluteLayout.SetLayoutFlags(TabsViewContainer, AbsoluteLayoutFlags.WidthProportional);
                TabsViewTopStub.HeightRequest = safeAreaTop;
                HeaderView.TranslationY = 44 - ((Thickness)Application.Current.Resources["HeaderViewMargin"]).Top;
            }
            else
            {
                HeaderView.TranslationY = 0;
            }

            MainTabContainer.Margin = new Thickness(MainTabContainer.Margin.Left,
                                                    TabsViewContainer.IsVisible ? containerHeight : 0,
                                                    MainTabContainer.Margin.Right,
                                                    MainTabContainer.Margin.Bottom);

            UpdateStatusBarTextColor();
        }

        private void UpdateStatusBarTextColor()
        {
            // Light status bar text over the tabs strip, dark text when it is hidden.
            if (TabsViewContainer.IsVisible)
            {
                App.SetLightBarTextColor();
            }
            else
            {
                App.SetDarkBarTextColor();
            }
        }

        private void OnOpenPayWindow(string url)
        {
            // The payment URL from the web view is handed to the view model unchanged.
            _viewModel.OpenPayWindow(url);
        }

        #region IAnimationPage implementation

        /// <summary>
        /// Empty hooks required by IAnimationPage; the page does nothing at animation start or end.
        /// </summary>
        public void OnAnimationStarted(bool isPopAnimation) { }

        public void OnAnimationFinished(bool isPopAnimation) { }

        #endregion
    }
}
