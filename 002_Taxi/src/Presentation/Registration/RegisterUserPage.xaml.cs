/*
 * Builds a phone-number registration screen in code and binds it to a RegisterViewModel, which
 * holds the state and commands. The constructor builds the view tree, creates the view model,
 * wires the agreement checkbox and queues focus on the phone entry. While the page is shown, it
 * subscribes to show and hide keyboard messages and moves focus between the phone and code entries
 * on the main thread. OnDisappearing unsubscribes and notifies the view model, and app resume and
 * sleep map to the view model's OnAppearing and OnDisappearing.
 */
using System;
using System.Collections.Generic;
using FormsControls.Base;
using Taxi.Behaviors;
using Taxi.Controls;
using Taxi.Converters;
using Taxi.Effects;
using Taxi.Extension;
using Taxi.Messaging;
using Taxi.Messaging.messages;
using Taxi.Presentation.Registration.Converters;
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
		/// Passes registerOnly as true, unlike the other constructor, whose default is false.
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
			// The bindings are created by InitializeComponent above, and setting BindingContext
			// here makes all of them resolve against this view model.
			BindingContext = _viewModel = new RegisterViewModel( registerOnly, startAddress, finishAddress,
																 intermediateAddresses, null, null, null, null, null,
																 null, null );

			if( Device.RuntimePlatform == Device.iOS )
			{
				// The cast throws if "GrayColor" is missing from the application resources or is
				// not a Color.
				SlimBorderEffect.SetBorderColor( AgreementCheckbox, (Color) Application.Current.Resources[ "GrayColor" ] );
				RoundCornersEffect.SetCornerRadius( AgreementCheckbox, 5 );
			}

			AgreementCheckbox.CheckedChanged += OnAreementCheckboxChanged;

			// For Azerbaijani, the two texts are swapped, so the label shows the terms text and
			// the button shows the agreement phrase.
			if( SettingsManager.Instance.Language == Language.Azerbaijani )
			{
				IAgreeLabel.Text = AppResources.TermsAndConditions;
				TermsAndCondsButton.Text = AppResources.IAgreeWith;
			}

			// Focus is queued on the main thread rather than called directly, so it runs after the
			// constructor has returned.
			Device.BeginInvokeOnMainThread( () => PhoneNumberEntry.Focus() );
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			App.IsMainpage = false;

			_messenger.Subscribe<ShowKeyboardMessage>(
				this,
				( sender, message ) => Device.BeginInvokeOnMainThread(
					() =>
					{
						// Any other value of the message matches no case and changes no focus.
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

			// These calls pair with the subscriptions in OnAppearing, so showing the page again
			// does not stack duplicate handlers.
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

		void OnAreementCheckboxChanged( object sender, Taxi.Controls.CheckedChangedEventArgs args )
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

		public IPageAnimation PageAnimation =>
			new SlidePageAnimation
			{
				Duration = AnimationDuration.Medium,
				Subtype = AnimationSubtype.FromBottom
			};

		#endregion

        private const string RegularFontKey = "FontFamilyAlsSector-Regular";

        private void InitializeComponent()
        {
            Resources = new ResourceDictionary
            {
                { "TextChangedConverter", new TextChangedEventArgsToTextChangedConverter() },
                { "FocusChangedConverter", new FocusEventArgsToValueConverter() }
            };
            BackgroundColor = Color.White;

            var greyColor = Color.FromRgb(150, 150, 150);

            // Header: logo, back button and service phone
            var logoImage = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                Aspect = Aspect.AspectFit,
                Source = "img_start_logo"
            };
            AbsoluteLayout.SetLayoutFlags(logoImage, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(logoImage, new Rectangle(0.5, 0, AbsoluteLayout.AutoSize, 32));

            var backButton = new Button
            {
                CornerRadius = 16,
                BackgroundColor = Color.White,
                Margin = new Thickness(-24, 0, 24, 0),
                Text = "×",
                FontSize = 28,
                TextColor = Color.Black,
                FontFamily = AppResource<string>(RegularFontKey),
                Padding = OnIos(new Thickness(0, 3, 0, 0))
            };
            AbsoluteLayout.SetLayoutFlags(backButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(backButton, new Rectangle(1, 0.5, 32, 32));
            backButton.SetBinding(Button.CommandProperty, "BackButtonCommand");

            var headerLayout = new AbsoluteLayout();
            headerLayout.Children.Add(logoImage);
            headerLayout.Children.Add(backButton);

            var servicePhoneButton = new Button
            {
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 25,
                HeightRequest = 30,
                BackgroundColor = Color.White,
                Padding = OnIos(new Thickness(0, 3, 0, 0))
            };
            servicePhoneButton.SetBinding(Button.TextProperty, "ServicePhone");
            servicePhoneButton.SetBinding(Button.CommandProperty, "ServicePhoneClickedCommand");

            var topLayout = new StackLayout { Spacing = 24 };
            FlexLayout.SetBasis(topLayout, new FlexBasis(120));
            FlexLayout.SetShrink(topLayout, 0);
            topLayout.Children.Add(headerLayout);
            topLayout.Children.Add(servicePhoneButton);

            // Phone number section
            var titleLabel = new Label
            {
                Text = Translate("RegistrationTitle"),
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 16
            };

            PhoneNumberEntry = new Entry
            {
                StyleId = nameof(PhoneNumberEntry),
                FontSize = 18,
                HeightRequest = 40,
                Keyboard = Keyboard.Telephone,
                Placeholder = Translate("RegistrationStaticLabel"),
                TextColor = Color.Black,
                FontFamily = AppResource<string>(RegularFontKey),
                ReturnType = ReturnType.Next
            };
            AbsoluteLayout.SetLayoutFlags(PhoneNumberEntry,
                AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.YProportional | AbsoluteLayoutFlags.WidthProportional);
            AbsoluteLayout.SetLayoutBounds(PhoneNumberEntry, new Rectangle(0, 0, 1, 40));
            PhoneNumberEntry.SetValue(EntryCursorColorEffect.CursorColorProperty, Color.Black);
            PhoneNumberEntry.SetBinding(SlimBorderEffect.BorderColorProperty,
                new Binding("PhoneNumberEntryState", converter: EntryStateConverter.Instance));
            PhoneNumberEntry.SetValue(RoundCornersEffect.CornerRadiusProperty, new CornerRadius(20));
            PhoneNumberEntry.SetValue(EntryPaddingEffect.PaddingProperty, new Thickness(24, 0));
            PhoneNumberEntry.SetBinding(Entry.TextProperty, "PhoneNumber");

            var phoneFocusedBehavior = new EventToCommandBehavior
            {
                Converter = (IValueConverter)Resources["FocusChangedConverter"]
            };
            phoneFocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Focused");
            phoneFocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "PhoneNumberFocusedCommand");
            PhoneNumberEntry.Behaviors.Add(phoneFocusedBehavior);

            var phoneUnfocusedBehavior = new EventToCommandBehavior
            {
                Converter = (IValueConverter)Resources["FocusChangedConverter"]
            };
            phoneUnfocusedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Unfocused");
            phoneUnfocusedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "PhoneNumberUnfocusedCommand");
            PhoneNumberEntry.Behaviors.Add(phoneUnfocusedBehavior);

            var phoneCompletedBehavior = new EventToCommandBehavior();
            phoneCompletedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Completed");
            phoneCompletedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "PhoneNumberCompletedCommand");
            PhoneNumberEntry.Behaviors.Add(phoneCompletedBehavior);

            PhoneNumberEntry.Effects.Add(new EntryWithoutClearButtonEffect());

            var sendButton = new Button
            {
                CornerRadius = 13,
                Text = "→",
                FontSize = 23,
                FontFamily = AppResource<string>(RegularFontKey),
                TextColor = Color.Black,
                Margin = new Thickness(-8, 0, 8, 0),
                BackgroundColor = AppResource<Color>("AccentColor"),
                Padding = OnIos(new Thickness(0, 5, 0, 0))
            };
            AbsoluteLayout.SetLayoutFlags(sendButton, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(sendButton, new Rectangle(1, 0.5, 26, 26));
            sendButton.SetBinding(Button.CommandProperty, "SendButtonCommand");
            sendButton.SetBinding(VisualElement.IsVisibleProperty, "IsSendButtonVisible");

            var phoneLayout = new AbsoluteLayout { Margin = new Thickness(0, 20, 0, 10) };
            phoneLayout.Children.Add(PhoneNumberEntry);
            phoneLayout.Children.Add(sendButton);

            var phoneExampleLabel = new Label
            {
                TextColor = greyColor,
                FontSize = 11,
                Margin = new Thickness(24, 0, 0, 0),
                Text = Translate("RegistrationPhoneNumberExample")
            };

            var phoneSection = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(24, 0, 24, 0)
            };
            phoneSection.Children.Add(titleLabel);
            phoneSection.Children.Add(phoneLayout);
            phoneSection.Children.Add(phoneExampleLabel);

            var phoneContainer = new ContentView { Content = phoneSection };
            FlexLayout.SetShrink(phoneContainer, 0);
            FlexLayout.SetBasis(phoneContainer, new FlexBasis(0.2f, true));

            // Verification section
            var authorizationMethodLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = Translate("AuthorizationMethod"),
                TextColor = greyColor,
                FontSize = 16
            };

            var phoneCallButton = new Button
            {
                Text = Translate("VerificationTypePhoneCall"),
                Style = AppResource<Style>("AppButtonSmall")
            };
            FlexLayout.SetBasis(phoneCallButton, new FlexBasis(112));
            phoneCallButton.SetBinding(Button.CommandProperty, "PhoneCallAuthorizationSelectedCommand");
            phoneCallButton.SetBinding(VisualElement.IsVisibleProperty, "IsPhoneAuthorizationsAllowed");

            var smsButton = new Button
            {
                Text = Translate("VerificationTypeSms"),
                Style = AppResource<Style>("AppButtonSmall")
            };
            FlexLayout.SetBasis(smsButton, new FlexBasis(112));
            smsButton.SetBinding(Button.CommandProperty, "SmsAuthorizationSelectedCommand");
            smsButton.SetBinding(VisualElement.IsVisibleProperty,
                new Binding("IsPhoneAuthorizationsAllowed", converter: InverseBooleanConverter.Instance));

            var telegramButton = new Button
            {
                Text = Translate("VerificationTypeTelegram"),
                Style = AppResource<Style>("AppButtonSmall")
            };
            FlexLayout.SetBasis(telegramButton, new FlexBasis(112));
            telegramButton.SetBinding(Button.CommandProperty, "TelegramAuthorizationSelectedCommand");

            var authorizationButtonsLayout = new FlexLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                JustifyContent = FlexJustify.SpaceEvenly,
                Padding = new Thickness(0, 16, 0, 16)
            };
            authorizationButtonsLayout.Children.Add(phoneCallButton);
            authorizationButtonsLayout.Children.Add(smsButton);
            authorizationButtonsLayout.Children.Add(telegramButton);

            var authorizationTypeLayout = new StackLayout
            {
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical
            };
            authorizationTypeLayout.SetBinding(VisualElement.IsVisibleProperty, "IsAthorizationTypeSelectorsVisible");
            authorizationTypeLayout.Children.Add(authorizationMethodLabel);
            authorizationTypeLayout.Children.Add(authorizationButtonsLayout);

            VerificationCodeEntry = new Entry
            {
                StyleId = nameof(VerificationCodeEntry),
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 120,
                MaxLength = 4,
                HeightRequest = 40,
                FontSize = 18,
                Keyboard = Keyboard.Numeric,
                Placeholder = Translate("VerificationCodePlaceholder"),
                TextColor = Color.Black,
                FontFamily = AppResource<string>(RegularFontKey),
                ReturnType = ReturnType.Done
            };
            VerificationCodeEntry.SetValue(EntryCursorColorEffect.CursorColorProperty, Color.Black);
            VerificationCodeEntry.SetBinding(SlimBorderEffect.BorderColorProperty,
                new Binding("VerificationCodeEntryState", converter: EntryStateConverter.Instance));
            VerificationCodeEntry.SetValue(RoundCornersEffect.CornerRadiusProperty, new CornerRadius(20));
            VerificationCodeEntry.SetValue(AlignEntryTextEffect.TextAlignmentProperty, TextAlignment.Center);
            VerificationCodeEntry.SetBinding(VisualElement.IsVisibleProperty, "IsCodeEntryVisible");
            VerificationCodeEntry.SetBinding(Entry.TextProperty, "VerificationCode");

            var codeCompletedBehavior = new EventToCommandBehavior();
            codeCompletedBehavior.SetValue(EventToCommandBehavior.EventNameProperty, "Completed");
            codeCompletedBehavior.SetBinding(EventToCommandBehavior.CommandProperty, "VerificationCodeCompletedCommand");
            VerificationCodeEntry.Behaviors.Add(codeCompletedBehavior);

            VerificationCodeEntry.Effects.Add(new EntryWithoutClearButtonEffect());
            VerificationCodeEntry.Effects.Add(new OtpAutoFillEntryEffect());

            RegStatusLabel = new Label
            {
                TextColor = greyColor,
                FontSize = 16,
                Margin = new Thickness(24, 0, 24, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
            RegStatusLabel.SetBinding(VisualElement.IsVisibleProperty, "IsInfoMessageVisible");
            RegStatusLabel.SetBinding(Label.TextProperty, "InfoMessage");

            var loadingIndicator = new ActivityIndicator
            {
                HeightRequest = 24,
                WidthRequest = 24,
                Color = Color.Black,
                IsRunning = true
            };
            loadingIndicator.SetBinding(VisualElement.IsVisibleProperty, "ShowVerificationLoading");

            var verificationLayout = new StackLayout
            {
                Spacing = 24,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            verificationLayout.Children.Add(authorizationTypeLayout);
            verificationLayout.Children.Add(VerificationCodeEntry);
            verificationLayout.Children.Add(RegStatusLabel);
            verificationLayout.Children.Add(loadingIndicator);

            var verificationContainer = new ContentView { Content = verificationLayout };
            FlexLayout.SetBasis(verificationContainer, new FlexBasis(0.2f, true));

            // Terms agreement section
            AgreementCheckbox = new Taxi.Controls.CheckBox
            {
                StyleId = nameof(AgreementCheckbox),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.White,
                HeightRequest = ByPlatform(24, 32),
                WidthRequest = ByPlatform(24, 32)
            };
            AgreementCheckbox.SetValue(Taxi.Controls.CheckBox.CheckedProperty, true);
            AgreementCheckbox.SetValue(Taxi.Controls.CheckBox.CheckboxBackgroundColorProperty, Color.White);
            AgreementCheckbox.SetValue(Taxi.Controls.CheckBox.TickColorProperty, Color.Black);

            IAgreeLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Start,
                Text = Translate("IAgreeWith")
            };

            TermsAndCondsButton = new Button
            {
                HeightRequest = 16,
                BackgroundColor = Color.White,
                FontFamily = AppResource<string>(RegularFontKey),
                Text = Translate("TermsAndConditions"),
                TextColor = Color.FromRgb(51, 147, 255),
                FontSize = 16,
                Padding = OnIos(new Thickness(0, 3, 0, 0))
            };
            TermsAndCondsButton.SetBinding(Button.CommandProperty, "TermsAndConditionsCommand");

            var agreementTextLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0, 2, 0, 0)
            };
            agreementTextLayout.Children.Add(IAgreeLabel);
            agreementTextLayout.Children.Add(TermsAndCondsButton);

            var agreementLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.Center,
                Spacing = 10,
                VerticalOptions = LayoutOptions.Start
            };
            agreementLayout.Children.Add(AgreementCheckbox);
            agreementLayout.Children.Add(agreementTextLayout);

            var agreementContainer = new ContentView { Content = agreementLayout };
            FlexLayout.SetBasis(agreementContainer, new FlexBasis(0.25f, true));

            var rootLayout = new FlexLayout
            {
                Margin = new Thickness(0, 50, 0, 0),
                Direction = FlexDirection.Column,
                JustifyContent = FlexJustify.SpaceBetween
            };
            rootLayout.Children.Add(topLayout);
            rootLayout.Children.Add(phoneContainer);
            rootLayout.Children.Add(verificationContainer);
            rootLayout.Children.Add(agreementContainer);

            Content = rootLayout;
        }

        private static string Translate(string key)
        {
            // ProvideValue is called with no service provider and returns the localized text for
            // the key.
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static T AppResource<T>(string key)
        {
            // Throws if the key is absent from the application resources, or if the stored value
            // is neither a T nor an OnPlatform of T.
            var value = Application.Current.Resources[key];
            // An OnPlatform<T> is turned into T by its implicit conversion, which picks the value
            // for the current platform.
            return value is OnPlatform<T> onPlatform ? onPlatform : (T)value;
        }

        private static T OnIos<T>(T value)
        {
            // On other platforms this returns default(T), which for Thickness is zero padding.
            return Device.RuntimePlatform == Device.iOS ? value : default(T);
        }

        private static double ByPlatform(double ios, double android)
        {
            if (Device.RuntimePlatform == Device.iOS)
                return ios;
            // For example, ByPlatform(24, 32) gives 24 on iOS, 32 on Android and 0 on any other
            // platform.
            return Device.RuntimePlatform == Device.Android ? android : 0d;
        }

		Entry PhoneNumberEntry;
		Entry VerificationCodeEntry;
		Label RegStatusLabel;
		Taxi.Controls.CheckBox AgreementCheckbox;
		Label IAgreeLabel;
		Button TermsAndCondsButton;

		readonly RegisterViewModel _viewModel;

		readonly IMessenger _messenger;
	}
}
