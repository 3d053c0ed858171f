/*
 * A content view that holds four bindable appearance settings: border color (black by default),
 * border width, corner radius and fill color. Each setter returns early when the new value equals
 * the current one, and otherwise stores it and raises a change notification. The constructor adds
 * no content.
 */
namespace Taxi.Controls
{
    using Xamarin.Forms;

    public class BottomMenuHeaderView : ContentView
    {
        /// <summary>
        /// The two-way default binding mode lets a bound source receive changes made on the view,
        /// and all four properties use it.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(
                propertyName: nameof(BorderColor),
                returnType: typeof(Color),
                declaringType: typeof(BottomMenuHeaderView),
                defaultValue: Color.Black,
                defaultBindingMode: BindingMode.TwoWay);

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set
            {
                if (BorderColor == value)
                {
                    return;
                }

                SetValue(BorderColorProperty, value);
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        /// <summary>
        /// The default is written as 0f because it must match the float return type, and an int 0
        /// would be rejected when the property is created.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(
                propertyName: nameof(BorderWidth),
                returnType: typeof(float),
                declaringType: typeof(BottomMenuHeaderView),
                defaultValue: 0f,
                defaultBindingMode: BindingMode.TwoWay);

        public float BorderWidth
        {
            get => (float)GetValue(BorderWidthProperty);
            set
            {
                // Float comparison is exact, so any tiny difference counts as a change.
                if (BorderWidth == value)
                {
                    return;
                }

                SetValue(BorderWidthProperty, value);
                OnPropertyChanged(nameof(BorderWidth));
            }
        }

        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(
                propertyName: nameof(CornerRadius),
                returnType: typeof(float),
                declaringType: typeof(BottomMenuHeaderView),
                defaultValue: 0f,
                defaultBindingMode: BindingMode.TwoWay);

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set
            {
                if (CornerRadius == value)
                {
                    return;
                }

                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        /// <summary>
        /// The property shares its name with its type. Where a type is expected, as in the getter's
        /// cast, Color means the Xamarin.Forms type, and where a value is expected it means this
        /// property.
        /// </summary>
        public static readonly BindableProperty ColorProperty =
            BindableProperty.Create(
                propertyName: nameof(Color),
                returnType: typeof(Color),
                declaringType: typeof(BottomMenuHeaderView),
                defaultValue: Color.Default,
                defaultBindingMode: BindingMode.TwoWay);

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set
            {
                if (Color == value)
                {
                    return;
                }

                SetValue(ColorProperty, value);
                OnPropertyChanged(nameof(Color));
            }
        }

        public BottomMenuHeaderView()
        {
        }
    }
}
