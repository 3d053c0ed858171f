/*
 * HeaderView is a header bar control whose commands, balance text, phone number and display modes
 * are bindable properties. Its click handlers forward taps to whichever command is bound. Changes
 * to Balance or Mode pass through the OnPropertyChanged override, which resizes and fills the
 * balance button and shows or hides the menu, cross, card icon and account area. The constructor
 * also moves the logo and, on screens at most 640 high, shrinks the menu button.
 */
using System;
using System.Windows.Input;
using Taxi.Controls;
using Taxi.DeviceFeature;
using Taxi.Helpers;
using Taxi.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls.Common
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HeaderView : AbsoluteLayout
    {
        public HeaderView()
        {
            InitializeComponent();

            // Translation is applied on top of the position the layout assigns, so the logo is
            // drawn offset from its laid-out X and Y by these amounts.
            LogoImage.TranslationX = LogoImage.X - 14;
            LogoImage.TranslationY = LogoImage.Y - 2;

            var screenSize = DependencyService.Get<IScreenInfo>().GetSrceenSize();
            // On short screens the menu button becomes a 38 by 38 circle, since a corner radius of
            // 19 is half of 38.
            if(screenSize.Height <= 640)
            {
                AbsoluteLayout.SetLayoutBounds(MenuButton, new Rectangle(0, 0.5, 38, 38));
                // PositionProportional makes x 0 and y 0.5 fractions of the layout, which
                // left-aligns and vertically centres the button, while 38 by 38 stays an absolute
                // size.
                AbsoluteLayout.SetLayoutFlags(MenuButton, AbsoluteLayoutFlags.PositionProportional);
                MenuButton.CornerRadius = 19;
            }
        }

        /// <summary>
        /// Each command property defaults to null, so each click handler below uses a
        /// null-conditional call and a tap with nothing bound does nothing.
        /// </summary>
        public static readonly BindableProperty MenuCommandProperty =
            BindableProperty.Create(nameof(MenuCommand), typeof(ICommand), typeof(HeaderView), null, BindingMode.OneWay);
        public ICommand MenuCommand
        {
            get => (ICommand)GetValue(MenuCommandProperty);
            set
            {
                // The setter returns early when the value is equal, so no change notification is
                // raised for a repeated assignment.
                if (Equals(MenuCommand, value))
                    return;

                SetValue(MenuCommandProperty, value);
                OnPropertyChanged(nameof(MenuCommand));
            }
        }

        public static readonly BindableProperty TopupCommandProperty =
            BindableProperty.Create(nameof(TopupCommand), typeof(ICommand), typeof(HeaderView), null, BindingMode.OneWay);
        public ICommand TopupCommand
        {
            get => (ICommand)GetValue(TopupCommandProperty);
            set
            {
                if (Equals(TopupCommand, value))
                    return;

                SetValue(TopupCommandProperty, value);
                OnPropertyChanged(nameof(TopupCommand));
            }
        }

        public static readonly BindableProperty BackCommandProperty =
            BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(HeaderView), null, BindingMode.OneWay);
        public ICommand BackCommand
        {
            get => (ICommand)GetValue(BackCommandProperty);
            set
            {
                if (Equals(BackCommand, value))
                    return;

                SetValue(BackCommandProperty, value);
                OnPropertyChanged(nameof(BackCommand));
            }
        }

		public static readonly BindableProperty ServiceCommandProperty =
			BindableProperty.Create(nameof(ServiceCommand), typeof(ICommand), typeof(HeaderView), null, BindingMode.OneWay);
		public ICommand ServiceCommand
		{
			get => (ICommand)GetValue(ServiceCommandProperty);
			set
			{
				if (Equals(ServiceCommand, value))
					return;

				SetValue(ServiceCommandProperty, value);
				OnPropertyChanged(nameof(ServiceCommand));
			}
		}

        /// <summary>
        /// The OnPropertyChanged override below does not handle ColorMode; it is only stored here.
        /// </summary>
        public static readonly BindableProperty ColorModeProperty =
            BindableProperty.Create(nameof(ColorMode), typeof(ColorMode), typeof(HeaderView), ColorMode.White, BindingMode.OneWay);

        public ColorMode ColorMode
        {
            get => (ColorMode)GetValue(ColorModeProperty);
            set
            {
                if (ColorMode == value)
                    return;

                SetValue(ColorModeProperty, value);
                OnPropertyChanged(nameof(ColorMode));
            }
        }

        /// <summary>
        /// Mode defaults to MenuOnly, so a header that never sets another Mode keeps the visibility
        /// defined in XAML, because the override only runs for Mode when its value actually
        /// changes.
        /// </summary>
        public static readonly BindableProperty ModeProperty =
            BindableProperty.Create(nameof(Mode), typeof(Mode), typeof(HeaderView), Mode.MenuOnly, BindingMode.OneWay);
        
        public Mode Mode
        {
            get => (Mode)GetValue(ModeProperty);
            set
            {
                if (Mode == value)
                    return;

                SetValue(ModeProperty, value);
                OnPropertyChanged(nameof(Mode));
            }
        }

        public static readonly BindableProperty BalanceProperty =
            BindableProperty.Create(nameof(Balance), typeof(string), typeof(HeaderView), null, BindingMode.OneWay);
        public string Balance
        {
            get => (string)GetValue(BalanceProperty); 
            set
            {
                if (Equals(Balance, value))
                    return;

                SetValue(BalanceProperty, value);
                OnPropertyChanged(nameof(Balance));
            }
        }

		public static readonly BindableProperty PhoneNumberProperty =
		   BindableProperty.Create(nameof(PhoneNumber), typeof(string), typeof(HeaderView), null, BindingMode.OneWay);
		public string PhoneNumber
		{
			get => (string)GetValue(PhoneNumberProperty);
			set
			{
				if (Equals(PhoneNumber, value))
					return;

				SetValue(PhoneNumberProperty, value);
				OnPropertyChanged(nameof(PhoneNumber));
			}
		}

		/// <summary>
		/// Each click handler passes null as the command parameter.
		/// </summary>
		void MenuClicked(object sender, EventArgs args)
        {
            MenuCommand?.Execute(null);
        }

        void BackButtonClicked(object sender, EventArgs args)
        {
            BackCommand?.Execute(null);
        }

		void ServicePhoneClicked(object sender, EventArgs args)
		{
			ServiceCommand?.Execute(null);
		}

		void TopupClicked(object sender, EventArgs args)
        {
            TopupCommand?.Execute(null);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // A Balance change picks its font size from the current Mode, and a later Mode change
            // does not recompute it, so the size can reflect an earlier Mode.
            if (propertyName == BalanceProperty.PropertyName)
            {
                // Strings longer than seven characters get the smaller font: an eight-character "1
                // 234,50" gets 12.5, while "120.00" gets 16 in CityWithMenu and 15 in any other
                // mode.
                if (Balance != null && Balance.Length > 7)
                {
                    BalanceButton.FontSize = 12.5;
                }
                else
                {
                    BalanceButton.FontSize = Mode == Mode.CityWithMenu ? 16 : 15;
                }

                BalanceButton.Text = Balance;
            }
            else if (propertyName == ModeProperty.PropertyName)
            {
                // For example, Back hides the menu button, MenuOnly and MenuWithCross hide the
                // account stack, only MenuWithCross shows the cross, and only CardWithMenu and
                // BalanceWithCardAndMenu show the card icon.
                MenuButton.IsVisible = Mode != Mode.Back;
                AccountStack.IsVisible = Mode != Mode.MenuOnly && Mode != Mode.MenuWithCross;
                CrossButton.IsVisible = Mode == Mode.MenuWithCross;
                CardIcon.IsVisible = Mode == Mode.CardWithMenu || Mode == Mode.BalanceWithCardAndMenu;
                switch (Mode)
                {
                    // The three balance modes share the balance caption, CardWithMenu uses the
                    // card caption, and any other mode gets two spaces.
                    case Mode.BalanceWithCardAndMenu:
                    case Mode.BalanceWithMenu:
                    case Mode.Balance:
                        BalanceLabel.Text = AppResources.BalanceLabel;
                        break;

                    case Mode.CardWithMenu:
                        BalanceLabel.Text = AppResources.CardLabel;
                        break;
                    default:
                        BalanceLabel.Text = "  ";
                        break;
                }
            }
        }
    }
}
