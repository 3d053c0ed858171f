using System;
using System.Collections.Generic;
using FormsControls.Base;
using Taxi.Controls;
using Taxi.Effects;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Taxi.Presentation.Registration
{
	[XamlCompilation( XamlCompilationOptions.Compile )]
	public partial class RegisterUserPage : ContentPage, IAnimationPage, IAppLifecycleAwarePage
	{
		/// <summary>
		/// The parameterless form starts sign-up only, with no addresses carried over.
		/// </summary>
		public RegisterUserPage() : this( true )
		{
		}

		public RegisterUserPage(
			bool registerOnly = false,
			string startAddress = null,
			string finishAddress = null,
			IList<string> intermediateAddresses = null )
		{
			InitializeComponent();

			NavigationPage.SetHasNavigationBar( this, false );

			_messenger = new FormsMessenger();
			BindingContext = _viewModel = new RegisterViewModel( registerOnly, startAddress, finishAddress,
																 intermediateAddresses, null, null, null, null, null,
																 null, null );

			// These effects style the checkbox border and corners only on iOS.
			if( Device.RuntimePlatform == "iOS" )
			{
				SlimBorderEffect.SetBorderColor( AgreementCheckbox, (Color) Application.Current.Resources[ "GrayColor" ] );
				RoundCornersEffect.SetCornerRadius( AgreementCheckbox, 5 );
			}

			AgreementCheckbox.CheckedChanged += OnAreementCheckboxChanged;

			// In Azerbaijani the two resource strings swap places, so the label shows the terms
			// text and the button shows the agree phrase, matching that language's word order.
			if( SettingsManager.Instance.Language == Language.Azerbaijani )
			{
				IAgreeLabel.Text = AppResources.TermsAndConditions;
				TermsAndCondsButton.Text = AppResources.IAgreeWith;
			}

			// Focus is deferred to the main-thread queue so it runs after construction finishes
			// rather than on a page not yet shown.
			Device.BeginInvokeOnMainThread( () => PhoneNumberEntry.Focus() );
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			App.IsMainpage = false;

			// Subscribed on every appearance and removed in OnDisappearing, so repeated navigation
			// never leaves duplicate handlers that would focus a field twice.
			_messenger.Subscribe<ShowKeyboardMessage>(
				this,
				( sender, message ) => Device.BeginInvokeOnMainThread(
					() =>
					{
						// Only the phone-number and verification-code fields are handled; any
						// other value of the message is ignored.
						switch( (FocusFor) message.Value )
						{
							case FocusFor.PhoneNumber:
								PhoneNumberEntry.Focus();
								break;

							case FocusFor.VerificationCode:
								VerificationCodeEntry.Focus();
								break;
						}
					} ) );

			_messenger.Subscribe<HideKeyboardMessage>(
				this,
				( sender, message ) => Device.BeginInvokeOnMainThread(
					() =>
					{
						switch( (FocusFor) message.Value )
						{
							case FocusFor.PhoneNumber:
								PhoneNumberEntry.Unfocus();
								break;

							case FocusFor.VerificationCode:
								VerificationCodeEntry.Unfocus();
								break;
						}
					} ) );
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			_viewModel.OnDisappearing();

			_messenger.Unsubscribe<ShowKeyboardMessage>( this );
			_messenger.Unsubscribe<HideKeyboardMessage>( this );
		}

		#region Helpers

		public void OnAppResume()
		{
			_viewModel.OnAppearing();
		}

		public void OnAppSleep()
		{
			_viewModel.OnDisappearing();
		}

		void OnAreementCheckboxChanged( object sender, CheckedChangedEventArgs args )
		{
			_viewModel.OnAgreementChanged( args.Checked );
		}

		#endregion

		#region IAnimationPage

		public void OnAnimationStarted( bool isPopAnimation )
		{
		}

		public void OnAnimationFinished( bool isPopAnimation )
		{
		}

		/// <summary>
		/// A new animation object is built on every read: a medium slide from the bottom.
		/// </summary>
		public IPageAnimation PageAnimation =>
			new SlidePageAnimation
			{
				Duration = AnimationDuration.Medium,
				Subtype = AnimationSubtype.FromBottom
			};

		#endregion

		readonly RegisterViewModel _viewModel;

		readonly IMessenger _messenger;
	}
}
