/*
 * Shows the feedback entry screen and lays a tap-to-dismiss "sent" popup over it when the view
 * model reports success. The constructor builds the popup once, makes a new view model the binding
 * context, and binds IsSuccessDialogVisible to the view model's ShowSuccessDialog. The
 * property-change override then adds or removes that popup as a child that fills the whole layout.
 * Dispose disposes the view model, clears the binding context and hides the loading indicator.
 */
using FFImageLoading.Transformations;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Taxi.Controls;
using Taxi.Controls.Abstract;
using Taxi.DeviceFeature;
using Taxi.Resx;
using Taxi.ViewModels;
using Xamarin.Forms;

namespace Taxi.Presentation.Feedback {
    public partial class FeedbackView : AbsoluteLayout, IDisposable {
        public static readonly BindableProperty IsSuccessDialogVisibleProperty =
            BindableProperty.Create("IsSuccessDialogVisible", typeof(bool), typeof(FeedbackView), false, BindingMode.OneWay);

        public bool IsSuccessDialogVisible {
            get => (bool)GetValue(IsSuccessDialogVisibleProperty);
            set {
                // Setting the same value again is skipped, so no extra change notice is raised.
                if (IsSuccessDialogVisible == value)
                    return;

                SetValue(IsSuccessDialogVisibleProperty, value);
                OnPropertyChanged();
            }
        }

        private readonly LeaveFeedbackViewModel _viewModel;
        private readonly StackLayout _popUpLayout;
        private readonly IScreenInfo _screenInfo;

        public FeedbackView(bool isForCurrentOrder = false) {
            InitializeComponent();
            _screenInfo = DependencyService.Get<IScreenInfo>();

            _popUpLayout = InitPopupLayout();
            BindingContext = _viewModel = new LeaveFeedbackViewModel(isForCurrentOrder, null, null, null);
            // Changes to ShowSuccessDialog reach OnPropertyChanged through this binding, which
            // shows or hides the popup.
            this.SetBinding(IsSuccessDialogVisibleProperty, nameof(_viewModel.ShowSuccessDialog));
            // On screens less than 667 units tall, the main grid's margin is set to zero.
            if (_screenInfo.GetSrceenSize().Height < 667) MainGrid.Margin = new Thickness(0);
            // The editor gets focus on the main thread 300 ms after the constructor has returned.
            Device.BeginInvokeOnMainThread(async () => {
                await Task.Delay(TimeSpan.FromMilliseconds(300));
                FeedbackEditor.Focus();
            });
        }

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            base.OnPropertyChanged(propertyName);

            // The bounds (0, 0, 1, 1) with AbsoluteLayoutFlags.All make the popup cover the whole
            // view.
            if (propertyName == IsSuccessDialogVisibleProperty.PropertyName) {
                if (IsSuccessDialogVisible)
                    Children.Add(_popUpLayout, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
                else
                    Children.Remove(_popUpLayout);
            }
        }

        public void Dispose() {
            _viewModel.Dispose();
            BindingContext = null;
            LoadingIndicatorContainer.IsVisible = false;
        }

        private StackLayout InitPopupLayout() {
            var popUpLayout = new StackLayout();
            popUpLayout.Children.Add(new Label {
                Text = AppResources.FeedbackSent,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 32,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.White
            });

            popUpLayout.Opacity = 0.7;
            popUpLayout.BackgroundColor = Color.Black;
            // A tap removes only the popup itself, so IsSuccessDialogVisible and the view-model
            // flag keep their values.
            popUpLayout.GestureRecognizers.Add(new TapGestureRecognizer {
                NumberOfTapsRequired = 1,
                Command = new Command(() => Children.Remove(popUpLayout))
            });

            return popUpLayout;
        }
    }
}
