/*
 * Extends Button with three two-way bindable settings, TextAllCaps, ActionBarSelectionStyle and
 * ImagePadding, which this class stores but does not act on itself. Each wrapper property skips
 * equal values, writes through SetValue and then raises PropertyChanged.
 */
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class SelectableButton : Button
    {
        public static readonly BindableProperty TextAllCapsProperty =
            BindableProperty.Create(nameof(TextAllCaps), typeof(bool), typeof(SelectableButton), false, BindingMode.TwoWay);

        public static readonly BindableProperty ActionBarSelectionStyleProperty =
            BindableProperty.Create(nameof(ActionBarSelectionStyle), typeof(bool), typeof(SelectableButton), false, BindingMode.TwoWay);

        /// <summary>
        /// The default is written as 0d because BindableProperty.Create rejects a default whose
        /// type differs from the double return type, so a plain int 0 would fail.
        /// </summary>
        public static readonly BindableProperty ImagePaddingProperty =
            BindableProperty.Create(nameof(ImagePadding), typeof(double), typeof(SelectableButton), 0d, BindingMode.TwoWay);

        public bool TextAllCaps
        {
            set
            {
                // Equal values return early, so a repeated assignment raises no change event; the
                // other two setters guard the same way.
                if(TextAllCaps == value)
                    return;

                SetValue(TextAllCapsProperty, value);
                OnPropertyChanged(nameof(TextAllCaps));
            }

            get
            {
                return (bool)GetValue(TextAllCapsProperty);
            }
        }

        public bool ActionBarSelectionStyle
        {
            set
            {
                if(ActionBarSelectionStyle == value)
                    return;

                SetValue(ActionBarSelectionStyleProperty, value);
                OnPropertyChanged(nameof(ActionBarSelectionStyle));
            }

            get
            {
                return (bool)GetValue(ActionBarSelectionStyleProperty);
            }
        }

        public double ImagePadding
        {
            set
            {
                if(ImagePadding == value)
                    return;

                SetValue(ImagePaddingProperty, value);
                OnPropertyChanged(nameof(ImagePadding));
            }

            get
            {
                return (double)GetValue(ImagePaddingProperty);
            }
        }
    }
}
