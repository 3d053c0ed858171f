/*
 * Popup form of the address picker. While shown, it listens for AddressSelectedMessage and turns
 * the first message or back press into a single ItemSelected event, where a null point means the
 * user backed out. When it disappears it calls SelectAddressView.Dispose and unsubscribes.
 */
using System;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Model;
using Rg.Plugins.Popup.Pages;

using Xamarin.Forms.Xaml;

namespace Taxi.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FavoritesAddressPopup : PopupPage
    {
        private readonly IMessenger _messenger;
        /// <summary>
        /// Becomes true on the first report and nothing here resets it, so each popup instance
        /// raises ItemSelected at most once.
        /// </summary>
        private bool _navigationRequested;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public class ItemSelectedEventArgs : EventArgs
        {
            public IPointOfInterest SelectedItem { get; set; }
        }

        public FavoritesAddressPopup()
        {
            InitializeComponent();
            _messenger = new FormsMessenger();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.IsMainpage = false;

            // This subscription lasts only until OnDisappearing removes it.
            _messenger.Subscribe<AddressSelectedMessage>(this, (sender, message) =>
            {
                OnPointOfInterestReceived(message.Address);
            });
        }

        private void OnPointOfInterestReceived(IPointOfInterest point)
        {
            if (_navigationRequested) return;
            _navigationRequested = true;

            ItemSelected?.Invoke(this, new ItemSelectedEventArgs { SelectedItem = point });
        }

        protected override bool OnBackButtonPressed()
        {
            // Backing out is reported as a null selection through the same once-only path.
            OnPointOfInterestReceived(null);
            // True marks the back press as handled, so default back handling does not run.
            return true;
        }

        public void OnBackButtonClicked(object sender, EventArgs args)
        {
            OnBackButtonPressed();
        }

        protected override void OnDisappearing()
        {
            SelectAddressView.Dispose();
            _messenger.Unsubscribe<AddressSelectedMessage>(this);
            base.OnDisappearing();
        }
    }
}
