/*
 * An Entry with four bindable appearance properties and two plain properties, ShowSuggestion and
 * UnderlineColor, that are kept in private fields. Every setter returns early when the new value
 * equals the current one, and otherwise stores it and raises PropertyChanged under the property's
 * name. The bindable ones read and write through GetValue and SetValue, so bindings and styles can
 * drive them. The plain ones live only in their fields and can be set from code only.
 */
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class ExtEntry : Entry
    {
        /// <summary>
        /// Defaults are a gray border, zero border width, zero corner radius and curved corners
        /// off.
        /// </summary>
        public static readonly BindableProperty BorderColorProperty =
            BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(ExtEntry), defaultValue: Color.Gray);
        public static readonly BindableProperty BorderWidthProperty =
                BindableProperty.Create(nameof(BorderWidth), typeof(int), typeof(ExtEntry), defaultValue: 0);
        public static readonly BindableProperty CornerRadiusProperty =
            BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(ExtEntry), defaultValue: 0.0);
        public static readonly BindableProperty IsCurvedCornersEnabledProperty =
            BindableProperty.Create(nameof(IsCurvedCornersEnabled), typeof(bool), typeof(ExtEntry), defaultValue: false);

        /// <summary>
        /// Plain field, not a BindableProperty, so ShowSuggestion cannot be the target of a binding
        /// or a style setter.
        /// </summary>
        private bool _showSuggestion;

        /// <summary>
        /// Starts transparent; this default is set on the field, not registered with a bindable
        /// property.
        /// </summary>
        private Color _underlineColor = Color.Transparent;

        public ExtEntry() { }

        public bool ShowSuggestion
        {
            get => _showSuggestion;
            set
            {
                // The equality guard keeps a repeated assignment from raising PropertyChanged.
                if (_showSuggestion == value)
                {
                    return;
                }

                _showSuggestion = value;
                OnPropertyChanged(nameof(ShowSuggestion));
            }
        }

        public Color UnderlineColor
        {
            get => _underlineColor;
            set
            {
                if (_underlineColor == value)
                {
                    return;
                }

                _underlineColor = value;
                OnPropertyChanged(nameof(UnderlineColor));
            }

        }

        public Color BorderColor
        {
            // Reads the bindable store, so the result reflects any binding or style and falls back
            // to Gray when nothing set it.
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

        public int BorderWidth
        {
            // The unboxing cast relies on the stored value being an int, the type the property was
            // registered with.
            get => (int)GetValue(BorderWidthProperty);
            set
            {
                if (BorderWidth == value)
                {
                    return;
                }

                SetValue(BorderWidthProperty, value);
                OnPropertyChanged(nameof(BorderWidth));
            }
        }

        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set
            {
                // Exact floating-point comparison: any different value, however close, is stored
                // and reported.
                if (CornerRadius == value)
                {
                    return;
                }

                SetValue(CornerRadiusProperty, value);
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        public bool IsCurvedCornersEnabled
        {
            get => (bool)GetValue(IsCurvedCornersEnabledProperty);
            set
            {
                if (IsCurvedCornersEnabled == value)
                {
                    return;
                }

                SetValue(IsCurvedCornersEnabledProperty, value);
                OnPropertyChanged(nameof(IsCurvedCornersEnabled));
            }
        }
    }
}
