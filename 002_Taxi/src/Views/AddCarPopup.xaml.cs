/*
 * Shows a map in a local web view inside a popup and connects it to an AddCarViewModel. The web
 * view reports map moves as text, which is parsed into a Position and passed to the view model.
 * The view model sends scripts to run in the web view and asks for the popup to close, both
 * through MessagingCenter. These subscriptions exist only between OnAppearing and OnDisappearing.
 */
using Plugin.Geolocator.Abstractions;
using Rg.Plugins.Popup.Pages;
using System;
using Taxi.Helpers;
using Taxi.ViewModels;
using Xamarin.Forms;

namespace Taxi.Views
{
    public partial class AddCarPopup : PopupPage
    {
        private readonly AddCarViewModel _viewModel;

        public AddCarPopup()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // The web view calls OnMapMoved whenever the map moves.
            LocalWebView.RegisterAction(OnMapMoved);

            // Setting BindingContext runs OnBindingContextChanged, which loads the view model's
            // MapUri into the web view.
            BindingContext = _viewModel = new AddCarViewModel();
        }

        public event EventHandler<EventArgs> Close;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext is AddCarViewModel viewModel)
            {
                LocalWebView.Uri = viewModel.MapUri;
            }
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            MessagingCenter.Subscribe<AddCarViewModel, string>(this, MessageKeys.EvaluateJavaScript, EvaluatejavaScriptFromMessageCenter);
            MessagingCenter.Subscribe<AddCarViewModel>(this, MessageKeys.ClosePopup, OnClosePopupMessage);

            await _viewModel.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            MessagingCenter.Unsubscribe<AddCarViewModel, string>(this, MessageKeys.EvaluateJavaScript);
            MessagingCenter.Unsubscribe<AddCarViewModel>(this, MessageKeys.ClosePopup);

            _viewModel.OnDisappearing();

            base.OnDisappearing();
        }

        private async void OnMapMoved(string coordinates)
        {
            // The text is expected as "lat;long", so "40.4;-3.7" gives latitude 40.4 and longitude
            // -3.7; input without ';' throws at parts[1].
            string[] parts = coordinates.Split(';');
            string lat = parts[0];
            string @long = parts[1];
            await _viewModel.OnMapMoved(new Position { Latitude = lat.StringToDouble(), Longitude = @long.StringToDouble() });
        }

        private void OnLoadingFinished(object sender, EventArgs args)
        {
            ProgressView.IsVisible = false;
            _viewModel.OnWebViewLoadingFinished();
        }

        private void EvaluatejavaScriptFromMessageCenter(AddCarViewModel vm, string script)
        {
            // The script runs on the main thread, whichever thread sent the message.
            Device.BeginInvokeOnMainThread(() => { LocalWebView.EvaluateJavaScript(script); });
        }

        private void OnClosePopupMessage(AddCarViewModel vm)
        {
            Close?.Invoke(this, EventArgs.Empty);
        }
    }
}
