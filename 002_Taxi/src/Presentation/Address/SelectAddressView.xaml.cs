/*
 * Address-entry view bound to a FavoritePageViewModel; it focuses the input field when created and
 * on each ShowKeyboardMessage, and Dispose removes that subscription.
 */
using System;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Presentation.Address
{
	public partial class SelectAddressView : ContentView, IDisposable
	{
		private readonly FavoritePageViewModel _viewModel;
		private readonly IMessenger _messenger;

		public SelectAddressView() : this(false)
		{ }

		public SelectAddressView(bool forFinishAddress = false)
		{
			InitializeComponent();
			
			_messenger = new FormsMessenger();
			BindingContext = _viewModel = new FavoritePageViewModel(forFinishAddress);

			_messenger.Subscribe<ShowKeyboardMessage>(this, (sender, message) => InputTextField.Focus());
			
			// Focus is queued on the main thread instead of being set directly inside the
			// constructor.
			Device.BeginInvokeOnMainThread(() => InputTextField.Focus());
		}

		public void Dispose()
		{
			_messenger.Unsubscribe<ShowKeyboardMessage>(this);
		}
	}
}
