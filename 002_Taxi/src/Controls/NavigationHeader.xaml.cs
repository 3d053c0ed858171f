/*
 * A Grid-based header control whose code-behind drives the TitleLabel, BackButton and CloseButton
 * children declared in its XAML. Write-only properties such as the styles, theme and header text
 * settings apply their value to those children at once and keep no copy. Title and
 * IsBackButtonEnabled read from and write to the children directly, and raise a change
 * notification only when the value differs. The two command properties are bindable, and the
 * OnPropertyChanged override copies their values onto the buttons when their change is reported.
 * Button click handlers re-raise the clicks as public events.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Taxi.Annotations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NavigationHeader : Grid
    {
        public NavigationHeader()
        {
            InitializeComponent();
        }

        #region Title

        public string Title { get => this.TitleLabel.Text;
            set
            {
                // Ordinal comparison, so a null title matches null and a change only in letter
                // case still counts as a change.
                if (string.Equals(Title, value, StringComparison.Ordinal))
                    return;
                TitleLabel.Text = value;
                OnPropertyChanged();
               
            }
        }

        /// <summary>
        /// These setters have no getter, so code can apply these options but never read them back.
        /// </summary>
        public BackButtonStyle BackButtonStyle {set => UpdateBackButtonStyle(value); }
        public CloseButtonStyle CloseButtonStyle { set => UpdateCloseButtonStyle(value); }
        public NavigationHeaderTheme NavigationHeaderTheme {set => UpdateNavigationHeaderTheme(value); }

        #endregion

        public event EventHandler<EventArgs> BackButtonClicked;

        /// <summary>
        /// Passes the incoming sender and args through unchanged, and does nothing when no one has
        /// subscribed.
        /// </summary>
        void OnBackButtonClicked(object sender, EventArgs e)
        {
            BackButtonClicked?.Invoke(sender, e);
        }

        public event EventHandler<EventArgs> CloseButtonClicked;

        void OnCloseButtonClicked(object sender, EventArgs e)
        {
            CloseButtonClicked?.Invoke(sender, e);
        }

        /// <summary>
        /// No default value is given, so CloseCommand is null until something sets it or binds it.
        /// </summary>
        public static readonly BindableProperty CloseCommandProperty =
            BindableProperty.Create(nameof(CloseCommand), typeof(ICommand), typeof(NavigationHeader));

        public ICommand CloseCommand
        {
            get => (ICommand) GetValue(CloseCommandProperty);
            set
            {
                // An equal command is ignored, which avoids a redundant SetValue and notification.
                if (Equals(CloseCommand, value)) return;
                SetValue(CloseCommandProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty BackCommandProperty =
            BindableProperty.Create(nameof(BackCommand), typeof(ICommand), typeof(NavigationHeader));

        public ICommand BackCommand
        {
            get => (ICommand) GetValue(BackCommandProperty);
            set
            {
                if (Equals(BackCommand, value)) return;
                SetValue(BackCommandProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This writes straight to the label, so whichever of HeaderTextColor and
        /// NavigationHeaderTheme is set last decides the title color.
        /// </summary>
        public Color HeaderTextColor
        {
            set => TitleLabel.TextColor = value;
        }

        public double HeaderFontSize
        {
            set => TitleLabel.FontSize = value;
        }

        public FontAttributes HeaderFontAttributes
        {
            set => TitleLabel.FontAttributes = value;
        }

        #region Back Button

        /// <summary>
        /// The enabled state lives only on BackButton, so the getter always reflects the button
        /// itself.
        /// </summary>
        public bool IsBackButtonEnabled {
            get => BackButton.IsEnabled;
            set
            {
                if (IsBackButtonEnabled == value) return;
                BackButton.IsEnabled = value;
                OnPropertyChanged();
            }
        }

        #endregion

        /// <summary>
        /// Each theme sets three things together: the background, the title color and the back
        /// icon. Any value other than Light or Dark leaves all three unchanged.
        /// </summary>
        private void UpdateNavigationHeaderTheme(NavigationHeaderTheme value)
        {
            switch (value)
            {
                case NavigationHeaderTheme.Light:
                    this.BackgroundColor = Color.White;
                    this.TitleLabel.TextColor = Color.Black;
                    this.BackButton.ImageSource = ImageSource.FromFile("ic_settings_back.png");
                    break;
                case NavigationHeaderTheme.Dark:
                    this.BackgroundColor = Color.Black;
                    this.TitleLabel.TextColor = Color.White;
                    this.BackButton.ImageSource = ImageSource.FromFile("ic_prev_driver.png");
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The base call runs first, then a command whose name matches is copied onto its button.
        /// SetValue also reports bindable property changes through this method, so commands set by
        /// binding reach the buttons as well.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == CloseCommandProperty.PropertyName)
            {
                CloseButton.Command = CloseCommand; 
            }

            if (propertyName==BackCommandProperty.PropertyName)
            {
                BackButton.Command = BackCommand;
            }
        }

        /// <summary>
        /// Any style other than Close shows the back button and any style other than Back shows
        /// the close button, so a third value shows both.
        /// </summary>
        private void UpdateBackButtonStyle(BackButtonStyle value)
        {
            BackButton.IsVisible = value != BackButtonStyle.Close;
            CloseButton.IsVisible = value != BackButtonStyle.Back;
        }

        /// <summary>
        /// Both branches need the Grid to have at least three column definitions and a matching
        /// style key in this control's Resources. For example, Clear fixes the third column at 48
        /// units, while Taxi sizes it to its content.
        /// </summary>
        private void UpdateCloseButtonStyle(CloseButtonStyle value)
        {
            switch (value)
            {
                case CloseButtonStyle.Clear:
                    ColumnDefinitions[2].Width = 48;
                    CloseButton.Style = (Style) Resources["ClearCloseButton"];
                    break;
                case CloseButtonStyle.Taxi:
                    ColumnDefinitions[2].Width = GridLength.Auto;
                    CloseButton.Style = (Style) Resources["TaxiCloseButton"];
                    break;
                default:
                    break;
            }
        }
    }


}
