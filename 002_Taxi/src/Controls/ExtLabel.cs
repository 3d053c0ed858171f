/*
 * A Label with one bindable flag, IncludeFontPadding, that defaults to false. Its setter stores a
 * new value only when it differs from the current one, then raises PropertyChanged.
 */
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class ExtLabel : Label
    {
        public ExtLabel()
        {
        }

        public static readonly BindableProperty IncludeFontPaddingProperty
           = BindableProperty.Create(nameof(IncludeFontPadding), typeof(bool), typeof(ExtLabel), false);

        public bool IncludeFontPadding
        {
            // The value comes from the bindable store, so bindings and styles apply.
            get => (bool)GetValue(IncludeFontPaddingProperty);
            set
            {
                if (IncludeFontPadding == value)
                {
                    return;
                }
                SetValue(IncludeFontPaddingProperty, value);
                OnPropertyChanged(nameof(IncludeFontPadding));
            }
        }
    }
}
