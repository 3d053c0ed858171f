/*
 * Builds a tappable, selectable button from a label over a background image, laid out in XAML with
 * this code-behind. Bindable properties hold the text, font, selection state and command. Their
 * changes reach the label and image in the OnPropertyChanged override, which maps each property
 * name to the view it updates. The colours and the unselected image are plain fields rather than
 * bindable properties, so they can't be binding targets; the Selected branch reads them to pick
 * which text colour and image to show. A tap runs the command and then raises Clicked, and the
 * control's width follows the label's width.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Windows.Input;

namespace Taxi.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TripSettingsButton
    {
        /// <summary>
        /// Selected defaults to false and binds two-way by default, so a view model can both drive
        /// and observe it. Nothing in the tap handler toggles it; changing it swaps the text colour
        /// and background image in OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create(nameof(Selected), typeof(bool), typeof(TripSettingsButton), false, BindingMode.TwoWay);
        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set
            {
                if (Selected == value) return;
                SetValue(SelectedProperty, value);
                OnPropertyChanged();
            }
        }


        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TripSettingsButton), default(string), BindingMode.TwoWay);
        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, System.StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged();
            }
        }


        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TripSettingsButton), null, BindingMode.TwoWay);
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }


        /// <summary>
        /// Handed unchanged to Command.Execute on each tap.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TripSettingsButton), null, BindingMode.OneWay);
        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value)) return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }



        /// <summary>
        /// Runs the command before raising Clicked. CanExecute is not checked first, and with no
        /// command set only Clicked is raised.
        /// </summary>
        private void OnTapGestureRecognizerTapped(object sender, EventArgs args)
        {        
            Command?.Execute(CommandParameter);
            this.Clicked?.Invoke(this, args);
        }
        public event EventHandler<EventArgs> Clicked;

        /// <summary>
        /// This code never pushes the 16 default to the label; only a later change is copied across
        /// in OnPropertyChanged.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TripSettingsButton), 16d, BindingMode.TwoWay);
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set
            {
                if (FontSize == value) return;
                SetValue(FontSizeProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(TripSettingsButton), default(string), BindingMode.TwoWay);
        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set
            {
                if (string.Equals(FontFamily, value, System.StringComparison.Ordinal)) return;
                SetValue(FontFamilyProperty, value);
                OnPropertyChanged();
            }
        }

        private Color _textColor = Color.White;
        public Color TextColor
        {
            get => _textColor;
            set
            {
                if (_textColor == value) return;
                _textColor = value;
                OnPropertyChanged();
                // The label is recoloured at once whatever Selected is. OnPropertyChanged later
                // chooses between this colour and SelectedTextColor each time Selected changes.
                this.TextLabel.TextColor = value;
            }
        }

        private Color _selectedTextColor = Color.FromHex("#ffc300");
        public Color SelectedTextColor
        {
            get => _selectedTextColor;
            set
            {
                if (_selectedTextColor == value) return;
                _selectedTextColor = value;
                // The label isn't touched here, so a new selected colour shows only the next time
                // Selected becomes true.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unselected image, write-only and not bindable; the Selected branch shows it again when
        /// Selected turns false.
        /// </summary>
        private string _backgroundImage;
        public string BackgroundImage
        {
            set
            {
                if (string.Equals(_backgroundImage, value, System.StringComparison.Ordinal)) return;
                _backgroundImage = value;
                OnPropertyChanged();
                // A null value is stored but does not clear the view, so the previously shown
                // image stays; a selected button keeps showing its selected image.
                if (_backgroundImage != null && !Selected) BackgroundImageView.Source = _backgroundImage;
            }
        }

  
        public static readonly BindableProperty SelectedBackgroundImageProperty = BindableProperty.Create(nameof(SelectedBackgroundImage), typeof(string), typeof(TripSettingsButton), default(string), BindingMode.TwoWay);
        /// <summary>
        /// Mirror of SelectedBackgroundImageProperty, refreshed in OnPropertyChanged. The setter
        /// compares against it, and the Selected branch reads it.
        /// </summary>
        private string _selectedBackgroundImage;
        public string SelectedBackgroundImage
        {
            get => (string)GetValue(SelectedBackgroundImageProperty);
            set
            {
                if (string.Equals(_selectedBackgroundImage, value, System.StringComparison.Ordinal)) return;
                SetValue(SelectedBackgroundImageProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Write-only pass-throughs to the label; neither value is stored or bindable.
        /// </summary>
        public TextAlignment HorizontalTextAlignment
        {
            set
            {
                TextLabel.HorizontalTextAlignment = value;
            }
        }

        public Thickness TextMargin
        {
            set 
            {
                TextLabel.Margin = value;
            }
        }

        /// <summary>
        /// Bindings write bindable properties through SetValue without calling the CLR setters, so
        /// this override is where changed values reach TextLabel and BackgroundImageView. Other
        /// names, such as Command, only get the base notification.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == FontSizeProperty.PropertyName)
            {
                TextLabel.FontSize = FontSize;
            }
            else if (propertyName == SelectedBackgroundImageProperty.PropertyName)
            {
                _selectedBackgroundImage = SelectedBackgroundImage;
            }
            else if (propertyName == TextProperty.PropertyName)
            {
                TextLabel.Text = Text;
            }
            else if (propertyName == SelectedProperty.PropertyName)
            {
                TextLabel.TextColor = Selected ? _selectedTextColor : _textColor;
                // Example: with SelectedBackgroundImage set and Selected turning true, the image
                // switches to it. Turning Selected false shows whatever the BackgroundImage field
                // holds.
                BackgroundImageView.Source = Selected ? _selectedBackgroundImage : _backgroundImage;
            }
            else if (propertyName == FontFamilyProperty.PropertyName)
            {
                TextLabel.FontFamily = FontFamily;
            }
        }
        public TripSettingsButton()
        {
            InitializeComponent();
            // Copying the label's measured width into WidthRequest makes the control as wide as
            // its text. Each later resize of the label, for instance after Text changes, requests
            // the new width.
            TextLabel.SizeChanged += (sender, e) =>
            {
                this.WidthRequest = TextLabel.Width;
            };
        }
    }
}
