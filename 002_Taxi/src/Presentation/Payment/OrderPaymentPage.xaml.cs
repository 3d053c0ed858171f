/*
 * Shows a full-page web view for a given address under a custom header with no navigation bar.
 * Closing is reported to the owner through the BackNavigationSelected event rather than by popping
 * the page here. A slide-from-bottom animation is supplied for the page transition.
 */
using FormsControls.Base;
using Taxi.Presentation.WebView;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Payment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPaymentPage : ContentPage, IAnimationPage
    {
        private bool _canNavigate;

        public OrderPaymentPage(string uri, string title)
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            HeaderControl.Title = title;
            SetCanNavigate(true);

            var webView = new WebContentView(uri) { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand };

            RootStackLayout.Children.Add(webView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Marks the app as no longer being on its main page while this page is visible.
            App.IsMainpage = false;
        }

        void CloseButtonClicked(object sender, System.EventArgs e)
        {
            // The flag lets only the first close tap raise the event, so repeated taps cannot
            // request back navigation twice. Nothing shown resets the flag to true afterwards.
            if (CanNavigate())
            {
                SetCanNavigate(false);
                BackNavigationSelected?.Invoke(this, new System.EventArgs());
            }
        }

        public event EventHandler BackNavigationSelected;

        public void OnAnimationStarted(bool isPopAnimation)
        {
        }

        public void OnAnimationFinished(bool isPopAnimation)
        {
        }

        public IPageAnimation PageAnimation
        {
            get
            {
                // A new animation object is created on each read of this property.
                return new FormsControls.Base.SlidePageAnimation()
                {
                    Duration = AnimationDuration.Medium,
                    Subtype = AnimationSubtype.FromBottom
                };
            }
        }

        private void SetCanNavigate(bool value)
        {
            _canNavigate = value;
        }

        private bool CanNavigate()
        {
            return _canNavigate;
        }
    }
}
