/*
 * A tappable row built on AbsoluteLayout that shows a label and an accessory image, styled through
 * six bindable properties. Each CLR setter drops unchanged values before calling SetValue. The
 * OnPropertyChanged override then copies the changed value onto the label or the image, so
 * bindings and direct assignment reach the views the same way. Selection changes the label colour
 * and shows or hides the accessory image. A tap runs the bound command with the current selection
 * state and then raises Clicked. The cell never changes Selected itself and leaves that to whoever
 * owns the command or the event.
 */
using System.Windows.Input;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls.TripSettings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionStyleCell : AbsoluteLayout
    {
        #region Properties
        public static readonly BindableProperty TextProperty = BindableProperty.Create(propertyName: "Text",
           returnType: typeof(string),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: default(string));
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal)) return;
                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        /// <summary>
        /// Defaults to false, and because the override only reacts to changes, the text colour and
        /// image visibility keep their markup values until Selected first differs from this
        /// default.
        /// </summary>
        public static readonly BindableProperty SelectedProperty = BindableProperty.Create(propertyName: "Selected",
            returnType: typeof(bool),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: false);
        public bool Selected
        {
            get { return (bool)GetValue(SelectedProperty); }
            set
            {
                if (Selected == value) return;
                SetValue(SelectedProperty, value);
                OnPropertyChanged(nameof(Selected));
            }
        }

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(propertyName: "Command",
            returnType: typeof(ICommand),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: default(ICommand));
        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set
            {
                // Uses object.Equals, which compares references unless the command type overrides
                // Equals, so assigning the same instance again does nothing.
                if (object.Equals(Command, value)) return;
                SetValue(CommandProperty, value);
                OnPropertyChanged(nameof(Command));
            }
        }

        public static readonly BindableProperty AccesoryImageProperty = BindableProperty.Create(propertyName: "AccesoryImage",
           returnType: typeof(string),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: default(string));
        public string AccesoryImage
        {
            get { return (string)GetValue(AccesoryImageProperty); }
            set
            {
                if (string.Equals(AccesoryImage, value, StringComparison.Ordinal)) return;
                SetValue(AccesoryImageProperty, value);
                OnPropertyChanged(nameof(AccesoryImage));
            }
        }

        public static readonly BindableProperty TextStyleProperty = BindableProperty.Create(propertyName: "TextStyle",
            returnType: typeof(Style),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: default(Style));
        public Style TextStyle
        {
            get { return (Style)GetValue(TextStyleProperty); }
            set
            {
                if (object.Equals(TextStyle, value)) return;
                SetValue(TextStyleProperty, value);
                OnPropertyChanged(nameof(TextStyle));
            }
        }

        /// <summary>
        /// Defaults to 0, and setting 0 on a fresh cell is dropped by the guard, so the label keeps
        /// its markup font size until some other value arrives.
        /// </summary>
        public static readonly BindableProperty TextFontSizeProperty = BindableProperty.Create(propertyName: "TextFontSize",
           returnType: typeof(double),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: default(double));
        public double TextFontSize
        {
            get { return (double)GetValue(TextFontSizeProperty); }
            set
            {
                if (TextFontSize == value) return;
                SetValue(TextFontSizeProperty, value);
                OnPropertyChanged(nameof(TextFontSize));
            }
        }

        public static readonly BindableProperty TextFontFamilyProperty = BindableProperty.Create(propertyName: "TextFontFamily",
            returnType: typeof(string),
            declaringType: typeof(SelectionStyleCell),
            defaultValue: default(string));
        public string TextFontFamily
        {
            get { return (string)GetValue(TextFontFamilyProperty); }
            set
            {
                if (string.Equals(TextFontFamily, value, StringComparison.Ordinal)) return;
                SetValue(TextFontFamilyProperty, value);
                OnPropertyChanged(nameof(TextFontFamily));
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Raised on each tap after the command has run, and passes on the original sender and
        /// arguments.
        /// </summary>
        public event EventHandler<EventArgs> Clicked;

        #endregion

        public SelectionStyleCell()
        {
            InitializeComponent();
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TextProperty.PropertyName)
            {
                TextLabel.Text = Text;
            }
            else if (propertyName == SelectedProperty.PropertyName)
            {
                // Example: when Selected is true the text is coloured ffc300 and the accessory
                // image is shown; when it is false the text turns white and the image is hidden.
                TextLabel.TextColor = Selected ? Color.FromHex("ffc300") : Color.White;
                AccesoryImageView.IsVisible = Selected;
            } 
            else if (propertyName == AccesoryImageProperty.PropertyName)
            {
                // Only the source is set here, because visibility stays tied to Selected, so an
                // image assigned while the cell is unselected shows up once the cell is selected.
                AccesoryImageView.Source = AccesoryImage;
            }
            else if (propertyName == TextStyleProperty.PropertyName)
            {
                TextLabel.Style = TextStyle;
            }
            else if (propertyName == TextFontSizeProperty.PropertyName)
            {
                TextLabel.FontSize = TextFontSize;
            }
            else if (propertyName == TextFontFamilyProperty.PropertyName)
            {
                TextLabel.FontFamily = TextFontFamily;
            }
        }

        /// <summary>
        /// The command gets the Selected value from before the tap as its parameter, for example
        /// false on the first tap of an unselected cell. CanExecute is not checked, and a null
        /// command is skipped before Clicked fires.
        /// </summary>
        void Handle_Tapped(object sender, System.EventArgs e)
        {
            Command?.Execute(Selected);
            Clicked?.Invoke(sender, e);
        }
    }
}
