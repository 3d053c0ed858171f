/*
 * Shows order and driver info in a bottom-sheet menu, plus a post-trip review, and tells the host
 * its size through messages it sends rather than through its own layout. The constructor builds
 * the view model from the orders and sends a first height. It then binds OrderInfoViewState to the
 * view model's CurrentViewState. When that state changes, OnPropertyChanged sends a new sheet
 * height and a dragger button height. Review states get 0 after a 500 ms delay; other states get
 * DraggerButtonHeight at once. OnAppearing starts the view model and subscribes to sheet-state
 * messages; OnDisappearing disposes the view model and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Taxi.DeviceFeature;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Model.ServerModel;
using Taxi.Controls;
using Xamarin.Forms;

namespace Taxi.Presentation.Main.DriverInfoBottomMenu
{
    public partial class DriverInfoBottomMenuView : AbsoluteLayout, ILifecycleAwareView
    {
        /// <summary>
        /// Base sheet height before the per-state additions in CalculateMenuHeight; the bottom
        /// safe-area inset is added on top.
        /// </summary>
        private const int DefaultMenuHeight = 170;

        /// <summary>
        /// Dragger height sent for non-review states; review states send 0 instead.
        /// </summary>
        public static readonly int DraggerButtonHeight = 160;

        /// <summary>
        /// Defaults to SearchingForDriver, so heights computed before the binding takes effect use
        /// that state.
        /// </summary>
        public static readonly BindableProperty OrderInfoViewStateProperty = BindableProperty
            .Create(nameof(OrderInfoViewState), typeof(OrderInfoMenuState), 
                typeof(DriverInfoBottomMenuView), 
                OrderInfoMenuState.SearchingForDriver, BindingMode.OneWay);

        private async Task SetupTimeout()
        {
            await Task.Delay(500);

            RequestDraggerButtonHeightUpdate(DraggerButtonHeight);
        }

        /// <summary>
        /// Each feedback option row is a 40-high ContentView holding a 16-point label bound to Name
        /// and NameColor.
        /// </summary>
        static DataTemplate CreateFeedbackOptionTemplate()
        {
            return new DataTemplate(() =>
            {
                var label = new Label
                {
                    VerticalOptions = LayoutOptions.Center,
                    FontSize = 16
                };
                label.SetBinding(Label.TextColorProperty, nameof(FeedbackOptionModel.NameColor));
                label.SetBinding(Label.TextProperty, nameof(FeedbackOptionModel.Name));

                return new NoSelectionCell
                {
                    View = new ContentView
                    {
                        HeightRequest = 40,
                        Content = label
                    }
                };
            });
        }

        private readonly DriverInfoBottomMenuViewModel _viewModel;

        private readonly IScreenInfo _screenInfo;
        private readonly IMessenger _messenger;

        private bool _isTabsVisible;

        public DriverInfoBottomMenuView() : this(false,new List<OrderInfo>())
        {
        }

        public DriverInfoBottomMenuView(bool isTabsVisible, IList<OrderInfo> orders)
        {
            InitializeComponent();
            FeedbackOptionsList.ItemTemplate = CreateFeedbackOptionTemplate();

            _isTabsVisible = isTabsVisible;

            // Must be set before RequestBottomSheetHeightUpdate, since CalculateMenuHeight reads
            // safe areas and screen size from it.
            _screenInfo = DependencyService.Get<IScreenInfo>();
            _messenger = new FormsMessenger();

            // The view model must exist before the height request below, because the review branch
            // reads its visibility flags.
            BindingContext = _viewModel = new DriverInfoBottomMenuViewModel(orders);

            RequestBottomSheetHeightUpdate();

            // Binding updates go through SetValue and reach the OnPropertyChanged override, which
            // resends the heights.
            this.SetBinding(OrderInfoViewStateProperty, "CurrentViewState");

            // On screens 568 points tall or shorter, the rating stars and pay-by-card containers
            // get smaller flex bases.
            if (_screenInfo.GetSrceenSize().Height <= 568)
            {
                FlexLayout.SetBasis(RatingStarsContainer, 120);
                FlexLayout.SetBasis(PayByCardButtonContainer, 60);
            }
        }

        public void OnAppearing()
        {
            _viewModel.Init();

            // The message contents are ignored; any sheet state change scrolls the content back to
            // the top, on the main thread.
            _messenger.Subscribe<BottomSheetMenuStateChangedMessage>(this, (sender, message) =>
            {
                Device.BeginInvokeOnMainThread(() => { MainScrollView.ScrollToAsync(0, 0, true); });
            });
        }

        public void OnDisappearing()
        {
            _viewModel.Dispose();
            // Pairs with the Subscribe in OnAppearing, so the handler only runs while the view is
            // shown.
            _messenger.Unsubscribe<BottomSheetMenuStateChangedMessage>(this);
        }

        public void OnTabsVisibilityChanged(bool visible)
        {
            // Only affects later height calculations; no new height is sent here.
            _isTabsVisible = visible;
        }

        public void OnOrdersChanged(IList<OrderInfo> orders)
        {
            _viewModel.Orders = orders;
        }

        /// <summary>
        /// Besides returning the height, review states also resize SendButtonContainer and change
        /// MainScrollView's bottom margin as side effects. States not listed keep 170 plus the
        /// bottom inset.
        /// </summary>
        private double CalculateMenuHeight(OrderInfoMenuState viewState)
        {
            var screenMargins = _screenInfo.GetSafeAreas();
            ScreenSize screenSize = _screenInfo.GetSrceenSize();

            // A negative bottom inset counts as zero.
            var bottomOffset = screenMargins.Bottom > 0 ? screenMargins.Bottom : 0;

            double height = DefaultMenuHeight + bottomOffset;

            switch (viewState)
            {
                case OrderInfoMenuState.SearchingForDriver:
                case OrderInfoMenuState.DriverFound:
                case OrderInfoMenuState.ClientInCar:
                    // With a bottom inset of 34, DriverFound gives 170+34+80+70 = 354, and
                    // SearchingForDriver or ClientInCar give 274.
                    height += (viewState == OrderInfoMenuState.DriverFound ? 80 : 0) + 70;
                    break;
                case OrderInfoMenuState.Review:
                case OrderInfoMenuState.ReviewTopRated:
                case OrderInfoMenuState.ReviewWithFeedback:

                    var imageMenuSize = 150;
                    var topMenuOffset = 60;
                    // Add padding only for feedback menu.
                    int padding = viewState == OrderInfoMenuState.ReviewWithFeedback ? 75 : 0;

                    // The TabsViewHeight resource must be a boxed double for this cast to succeed.
                    double tabsHeight = _isTabsVisible
                        ? (Double) Application.Current.Resources["TabsViewHeight"]
                        : 0;

                    double screenHeightWithoutMargins = screenSize.Height - screenMargins.Top - tabsHeight;

                    // With feedback options shown, the sheet fills all height below the top safe
                    // area and tabs.
                    if (_viewModel.IsTripFeedbackOptionsVisible)
                    {
                        height = screenHeightWithoutMargins;
                    }
                    else
                    {
                        // For example, with no inset, pay-by-card and tips shown and send-feedback
                        // hidden: 170+80+150+60+80 = 540, then capped at the available height.
                        height += _viewModel.IsPayByCardButtonVisible ? 80 : 0;
                        height += imageMenuSize;
                        height += topMenuOffset;
                        height += _viewModel.IsTipsVisible ? 80 : 0;
                        height += _viewModel.IsSendFeedbackButtonVisible ? 80 : 0;

                        if (height > screenHeightWithoutMargins)
                        {
                            height = screenHeightWithoutMargins;
                        }
                    }

                    // Make button with custom height
                    var sendButtonLayout = AbsoluteLayout.GetLayoutBounds(SendButtonContainer);
                    // The send button grows by the bottom inset so its content stays above it.
                    sendButtonLayout.Height = 80 + bottomOffset;
                    AbsoluteLayout.SetLayoutBounds(SendButtonContainer, sendButtonLayout);

                    // Remove spaces at the bottom of list
                    Thickness margin = MainScrollView.Margin;
                    // For example, with a 34 inset in ReviewWithFeedback, the bottom margin is
                    // 30+17+75 = 122.
                    MainScrollView.Margin = new Thickness(margin.Left, margin.Top, margin.Right,
                        30 + bottomOffset / 2 + padding);

                    break;
            }

            return height;
        }

        public OrderInfoMenuState OrderInfoViewState
        {
            get => (OrderInfoMenuState) GetValue(OrderInfoViewStateProperty);
            set
            {
                // Setting the same value returns early, so no repeat height messages are sent.
                if (OrderInfoViewState == value)
                    return;

                SetValue(OrderInfoViewStateProperty, value);

                OnPropertyChanged(nameof(OrderInfoViewState));
            }
        }

        protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only state changes trigger this. The sheet height is sent before the dragger height.
            if (propertyName == OrderInfoViewStateProperty.PropertyName)
            {
                RequestBottomSheetHeightUpdate();

                switch (OrderInfoViewState)
                {
                    case OrderInfoMenuState.ReviewWithFeedback:
                    case OrderInfoMenuState.ReviewTopRated:
                    case OrderInfoMenuState.Review:

                        // The 500 ms delay and the dragger message run on a thread-pool task, not
                        // the UI thread.
                        Task.Run(async () =>
                        {
                            await Task.Delay(500);

                            RequestDraggerButtonHeightUpdate(0);
                        });

                        // If topped rated, move stars layout to the bottom, because it does not
                        // contain any other components [Feedback, Tips etc.], so it should be 
                        // attached to the "Send Button"
                        MainContainer.HeightRequest = OrderInfoViewState == OrderInfoMenuState.ReviewTopRated
                            ? HeightRequest - 60 - 16
                            : -1;
                        break;

                    default:
                        // Non-review states restore the dragger at once, with no delay.
                        RequestDraggerButtonHeightUpdate(DraggerButtonHeight);
                        break;

                }
            }
        }

        private void RequestBottomSheetHeightUpdate()
        {
            // Computes the height for the current state, including the layout side effects above,
            // and publishes it for whoever sizes the sheet.
            _messenger.Send(new BottomSheetMenuChangeHeightMessage(CalculateMenuHeight(OrderInfoViewState)));
        }

        private void RequestDraggerButtonHeightUpdate(double newHeight)
        {
            _messenger.Send(new BottomSheetMenuDraggerButtonHeightMessage(newHeight));
        }
    }
}
