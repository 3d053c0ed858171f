/*
 * An Editor with bindable corner radius, border width, border color and highlight flag, defaulting
 * to zero, zero, a default-constructed Color and false. The class only stores these values and
 * reports changes; EditorHighlighterBehavior sets the highlight flag from the text.
 */
namespace Taxi.Controls.Abstract
{
    using Xamarin.Forms;

    public class ExtendedEditor : Editor
    {
        /// <summary>
        /// Bindings and XAML set values through SetValue on these fields directly, so the early
        /// return and OnPropertyChanged call in the matching CLR setters apply only when code
        /// assigns the property.
        /// </summary>
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(
                                                                                        nameof(CornerRadius),
                                                                                        typeof(double),
                                                                                        typeof(ExtendedEditor),
                                                                                        0.0);

        public static readonly BindableProperty BorderWidthProperty = BindableProperty.Create(
                        nameof(BorderWidth),
                        typeof(double),
                        typeof(ExtendedEditor),
                        0.0);
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(
                        nameof(BorderColor),
                        typeof(Color),
                        typeof(ExtendedEditor),
                        new Color());

        /// <summary>
        /// Default false, so an editor with text shows no highlight until its text first changes
        /// while the behavior is attached.
        /// </summary>
        public static readonly BindableProperty IsHighlightedProperty = BindableProperty.Create(
                        nameof(IsHighlighted),
                        typeof(bool),
                        typeof(ExtendedEditor),
                        false);

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set
            {
                // Exact double comparison: 4.0 and 4.0000001 count as different and both reach
                // SetValue.
                if (CornerRadius == value)
                {
                    return;
                }

                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged();
            }
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set
            {
                if (BorderWidth == value)
                {
                    return;
                }

                SetValue(BorderWidthProperty, value);
                OnPropertyChanged();
            }
        }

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
                OnPropertyChanged();
            }
        }

        public bool IsHighlighted
        {
            get => (bool)GetValue(IsHighlightedProperty);
            set
            {
                // Assigning the current value, as EditorHighlighterBehavior does on each edit of
                // non-empty text, returns here without notifying.
                if (IsHighlighted == value)
                {
                    return;
                }

                SetValue(IsHighlightedProperty, value);
                OnPropertyChanged();
            }
        }
    }
}
