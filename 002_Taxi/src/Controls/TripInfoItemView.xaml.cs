/*
 * Lays out a row with left text, a line of filler dots and right text, like a receipt entry. Four
 * bindable properties hold the texts, the font size and the color. The OnPropertyChanged override
 * copies each changed value onto the matching labels. Size-change handlers rebuild the dots to fit
 * their container and stop the right text from taking more than three quarters of the row.
 */
using System;
using Xamarin.Forms;

namespace Taxi.Controls
{
    public partial class TripInfoItemView : StackLayout
    {

        public static readonly BindableProperty LeftTextProperty = BindableProperty.Create(nameof(LeftText), typeof(string), typeof(TripInfoItemView), "", BindingMode.TwoWay);
        public static readonly BindableProperty RightTextProperty = BindableProperty.Create(nameof(RightText), typeof(string), typeof(TripInfoItemView), "", BindingMode.TwoWay);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TripInfoItemView), 12d, BindingMode.TwoWay);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TripInfoItemView), Color.Black, BindingMode.TwoWay);

        public TripInfoItemView()
        {
            InitializeComponent();
            // Each resize resets the label to one dot and measures it with unlimited width, so the
            // fill always starts over and does not grow from the old text.
            DotsContainer.SizeChanged += (sender, e) =>
            {
                DotsLabel.Text = ".";
                SizeRequest size = DotsLabel.Measure(Double.PositiveInfinity, DotsLabel.Height);
                GenerateDots(DotsLabel, size.Request.Width);
            };
            // For example, in a 400-wide row a 320-wide right label is capped at a WidthRequest of
            // 300.
            RightLabel.SizeChanged += (sender, args) =>
            {
                if (RightLabel.Width > this.Width * 0.75)
                {
                    RightLabel.WidthRequest = this.Width * 0.75;
                }
            };
        }

        /// <summary>
        /// Adds " ." and measures again, recursing until the measured width reaches the container
        /// width minus 16. Each call adds one dot, so the recursion depth equals the number of dots
        /// added. A container 16 wide or less keeps the single starting dot.
        /// </summary>
        private void GenerateDots(Label elem, double width)
        {
            if (width < DotsContainer.Width - 16)
            {
                elem.Text += " .";
                SizeRequest size = elem.Measure(Double.PositiveInfinity, elem.Height);
                GenerateDots(elem, size.Request.Width);
            }
        }

        public string LeftText
        {
            get { return (string)GetValue(LeftTextProperty); }
            set
            {
                // The ordinal comparison means a value that differs only in case still counts as a
                // change. An equal value returns without writing the store.
                if (String.Equals(LeftText, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(LeftTextProperty, value);
                OnPropertyChanged(nameof(LeftText));
            }
        }

        public string RightText
        {
            get { return (string)GetValue(RightTextProperty); }
            set
            {
                if (String.Equals(RightText, value, StringComparison.Ordinal))
                {
                    return;
                }
                SetValue(RightTextProperty, value);
                OnPropertyChanged(nameof(RightText));
            }
        }

        public double FontSize
        {
            get { return (double)GetValue(FontSizeProperty); }
            set
            {
                if (FontSize == value)
                {
                    return;
                }
                SetValue(FontSizeProperty, value);
                OnPropertyChanged(nameof(FontSize));
            }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set
            {
                if (TextColor == value)
                {
                    return;
                }
                SetValue(TextColorProperty, value);
                OnPropertyChanged(nameof(TextColor));
            }
        }

        /// <summary>
        /// Routes by property name. Font size and color go to all three labels, and each text goes
        /// only to its own label. A label changes only when its property reports a change, so the
        /// labels keep what they already had until the property is set.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == FontSizeProperty.PropertyName)
            {
                LeftLabel.FontSize = FontSize;
                RightLabel.FontSize = FontSize;
                DotsLabel.FontSize = FontSize;
            }
            else if (propertyName == TextColorProperty.PropertyName)
            {
                LeftLabel.TextColor = TextColor;
                DotsLabel.TextColor = TextColor;
                RightLabel.TextColor = TextColor;
            }
            else if (propertyName == LeftTextProperty.PropertyName)
            {
                LeftLabel.Text = LeftText;
            }
            else if (propertyName == RightTextProperty.PropertyName)
            {
                RightLabel.Text = RightText;
            }
        }
    }
}
