/*
 * Hosts an address picker and reports one chosen point of interest through ItemSelected. The
 * constructor builds a SelectAddressView and adds it to MainContainer. While the page is visible
 * it listens for AddressSelectedMessage, and every message or back press goes through
 * OnPointOfInterestReceived, which raises ItemSelected only once. Leaving the page disposes the
 * view and drops the subscription.
 */
using System;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Taxi.Presentation.Address;
using Xamarin.Forms;

namespace Taxi.Views
{
    public partial class FavoritesAddressPage : ContentPage
    {
        private readonly IMessenger _messenger;
        /// <summary>
        /// Set by the first selection or back press and never cleared here, so any later message is
        /// ignored.
        /// </summary>
        private bool _navigationRequested;
        private SelectAddressView _mainView;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public class ItemSelectedEventArgs : EventArgs
        {
            public IPointOfInterest SelectedItem { get; set; }
        }

        public FavoritesAddressPage() : this(false)
        {
        }

        public FavoritesAddressPage(bool forFinishAddress = false)
        {
            InitializeComponent();
            _messenger = new FormsMessenger();
            // When true, the header shows the destination label and the same flag goes to the
            // view.
            if(forFinishAddress)
            {
                NavigationHeader.Title = Taxi.Resx.AppResources.ToLabel;
            }
            _mainView = new SelectAddressView(forFinishAddress)
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            MainContainer.Children.Add(_mainView);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.IsMainpage = false;

            _messenger.Subscribe<AddressSelectedMessage>(this, (sender, message) =>
            {
                OnPointOfInterestReceived(message.Address);
            });
        }

        private void OnPointOfInterestReceived(IPointOfInterest point)
        {
            // Stops a second message or back press from raising ItemSelected again.
            if (_navigationRequested) return;
            _navigationRequested = true;

            ItemSelected?.Invoke(this, new ItemSelectedEventArgs { SelectedItem = point });
        }

        protected override void OnDisappearing()
        {
            _mainView?.Dispose();
            _messenger?.Unsubscribe<AddressSelectedMessage>(this);
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // A back press is reported as a null selection, so listeners must handle a missing
            // point.
            OnPointOfInterestReceived(null);
            // Returning true marks the back press as handled, so default back handling does not
            // run.
            return true;
        }

        public void OnBackButtonClicked(object sender, EventArgs args)
        {
            OnBackButtonPressed();
        }
    }
}
