/*
 * A round badge that shows short bold white text over a colored box, red unless BoxColor is
 * changed. The constructor layers a RoundedView filling the layout under a centered Label, and
 * binds the box color and label text to this badge's own properties. It also binds the badge's
 * width and visibility to Text through converters, so setting Text alone resizes, shows or hides
 * it.
 */
namespace Taxi.Controls
{
    using System;
    using System.Globalization;
    using Taxi.Controls.Abstract;
    using Xamarin.Forms;

    public class Badge : AbsoluteLayout
    {
        protected RoundedView Box;
        protected Label Label;

        /// <summary>
        /// Text defaults to an empty string, so a new badge starts hidden by the visibility binding
        /// set in the constructor.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            propertyName: nameof(Text),
            returnType: typeof(string),
            declaringType: typeof(Badge),
            defaultValue: "",
            defaultBindingMode: BindingMode.TwoWay);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set
            {
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }

                SetValue(TextProperty, value);
                OnPropertyChanged(nameof(Text));
            }
        }

        public static readonly BindableProperty BoxColorProperty =
            BindableProperty.Create(
                propertyName: nameof(BoxColor),
                returnType: typeof(Color),
                declaringType: typeof(Badge),
                defaultValue: Color.Default,
                defaultBindingMode: BindingMode.TwoWay);

        public Color BoxColor
        {
            get => (Color)GetValue(BoxColorProperty);
            set
            {
                if (BoxColor == value)
                {
                    return;
                }

                SetValue(BoxColorProperty, value);
                OnPropertyChanged(nameof(BoxColor));
            }
        }

        public Badge() : this(20, 13)
        {
        }

        public Badge(double size, double fontSize)
        {
            HeightRequest = size;
            WidthRequest = HeightRequest;

            // The corner radius is half the requested height and is set once here; it is not
            // bound, so later size changes leave it as is.
            Box = new RoundedView()
            {
                CornerRadius = HeightRequest / 2,
            };

            Box.SetBinding(VisualElement.BackgroundColorProperty, new Binding(nameof(BoxColor), source: this));
            // The proportional rectangle (0,0,1,1) with all flags makes the box fill the layout,
            // and adding it first puts the label on top.
            Children.Add(Box, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            Label = new Label
            {
                TextColor = Color.White,
                FontSize = fontSize,
                FontAttributes = FontAttributes.Bold,
            };

            Label.SetBinding(Label.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            // Only the position is proportional, so the label is centered at its natural size.
            Children.Add(Label, new Rectangle(0.5, 0.5, AutoSize, AutoSize), AbsoluteLayoutFlags.PositionProportional);

            // The converter captures the starting width as its base: size 20 with text "123" gives
            // 20 * (1 + 0.33 * 2) = 33.2.
            this.SetBinding(VisualElement.WidthRequestProperty, new Binding(nameof(Text), BindingMode.OneWay, source: this, converter: new BadgeWidthConverter(WidthRequest)));
            // The badge is visible only while Text holds some non-whitespace character.
            this.SetBinding(VisualElement.IsVisibleProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this, converter: Converters.StringNotNullOrEmptyBoolConverter.Instance));

            // This replaces the Color.Default default, and the box picks it up through the binding
            // above.
            this.BoxColor = Color.Red;
        }
    }

    internal class BadgeWidthConverter : IValueConverter
    {
        private readonly double baseWidth;
        private const double widthRatio = 0.33;

        public BadgeWidthConverter(double baseWidth)
        {
            this.baseWidth = baseWidth;
        }

        /// <summary>
        /// Empty text, one-character text or a non-string value keeps the base width, and each
        /// extra character adds a third of it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string text && text.Length > 1)
            {
                return baseWidth * (1 + widthRatio * (text.Length - 1));
            }
            else
            {
                return baseWidth;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so the width binding has to stay one-way.
            throw new NotSupportedException();
        }
    }
}
