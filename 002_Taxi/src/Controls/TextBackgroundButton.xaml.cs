/*
 * Shows a text label over a background image that switches between a default and a selected image
 * as the Selected flag changes. Selection, both images, the command and its parameter are stored
 * as bindable properties. Text, color, font and padding go straight to the inner label and its
 * container. Each setter ignores a value equal to the current one and otherwise raises a change
 * notification. The OnPropertyChanged override catches notifications for the three image-related
 * properties and picks the image to display. A tap raises Clicked and then runs Command.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Taxi.Controls
{
    public partial class TextBackgroundButton
    {
        /// <summary>
        /// Selected starts as false and binds two-way, so a value set on the control also flows
        /// back to a bound source.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create("Selected", typeof(bool), typeof(TextBackgroundButton), false, BindingMode.TwoWay);
        public static readonly BindableProperty DefaultImageProperty = BindableProperty.Create("DefaultImage", typeof(ImageSource), typeof(TextBackgroundButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty SelectedImageProperty = BindableProperty.Create("SelectedImage", typeof(ImageSource), typeof(TextBackgroundButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create("Command", typeof(ICommand), typeof(TextBackgroundButton), null, BindingMode.TwoWay);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create("CommandParameter", typeof(object), typeof(TextBackgroundButton), null, BindingMode.OneWay);

        public TextBackgroundButton()
        {
            InitializeComponent();
            // DefaultImage still holds its null default at this point, so the image starts with no
            // source. Images assigned later reach it through OnPropertyChanged.
            BackgroundImage.Source = DefaultImage;
        }

        public bool Selected
        {
            get => (bool)GetValue(SelectedProperty);
            set
            {
                // Assigning the current value returns here, so repeated assignments raise no
                // notification and cause no image refresh.
                if (Selected == value)
                    return;
                SetValue(SelectedProperty, value);
                OnPropertyChanged();
            }
        }

        public ImageSource DefaultImage
        {
            get => (ImageSource)GetValue(DefaultImageProperty);
            set
            {
                if (Equals(DefaultImage, value))
                    return;
                SetValue(DefaultImageProperty, value);
                OnPropertyChanged();
            }
        }

        public ImageSource SelectedImage
        {
            get => (ImageSource)GetValue(SelectedImageProperty);
            set
            {
                if (Equals(SelectedImage, value))
                    return;
                SetValue(SelectedImageProperty, value);
                OnPropertyChanged();
            }
        }

        public string Text
        {
            get => ButtonTitle.Text;
            set
            {
                // The comparison is ordinal, so a change that differs only in letter case still
                // counts as a change.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                    return;
                ButtonTitle.Text = value;
                OnPropertyChanged();
            }
        }

        public Color TextColor
        {
            get => ButtonTitle.TextColor;
            set
            {
                if (TextColor == value)
                    return;
                ButtonTitle.TextColor = value;
                OnPropertyChanged();
            }
        }

        public double FontSize
        {
            get => ButtonTitle.FontSize;
            set
            {
                if (FontSize == value)
                    return;
                ButtonTitle.FontSize = value;
                OnPropertyChanged();
            }
        }

        public FontAttributes FontAttributes
        {
            get => ButtonTitle.FontAttributes;
            set
            {
                if (FontAttributes == value)
                    return;
                ButtonTitle.FontAttributes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This property is write-only and raises no notification, so the padding can't be read
        /// back or observed through this control.
        /// </summary>
        public Thickness TextPadding
        {
            set => LabelContentView.Padding = value;
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value))
                    return;
                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                    return;
                SetValue(CommandParameterProperty, value);
                OnPropertyChanged();
            }
        }

        public event EventHandler<EventArgs> Clicked;

        /// <summary>
        /// Clicked subscribers run before the command. Execute is called directly whenever Command
        /// is set, with CommandParameter, which may be null.
        /// </summary>
        void OnTapped(object sender, EventArgs e)
        {
            Clicked?.Invoke(this, e);
            Command?.Execute(CommandParameter);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // For example, setting Selected to true shows SelectedImage. Setting it back to false
            // restores DefaultImage.
            if (propertyName == SelectedProperty.PropertyName)
                BackgroundImage.Source = Selected ? SelectedImage : DefaultImage;
            else if (propertyName == DefaultImageProperty.PropertyName)
            {
                // A new default image is shown only while unselected. If the control is selected,
                // it appears once Selected turns false.
                if (!Selected)
                    BackgroundImage.Source = DefaultImage;
            }
            else if (propertyName == SelectedImageProperty.PropertyName)
            {
                // Likewise, a new selected image stays hidden until Selected becomes true.
                if (Selected)
                    BackgroundImage.Source = SelectedImage;
            }
        }
    }
}
