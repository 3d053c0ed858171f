/*
 * A relative-layout control that wraps an inner entry and a section image. It exposes the entry's
 * text and placeholder, and it re-raises the entry's text-change events to its own subscribers.
 * Setting Section swaps the image.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CalculatorEntry : RelativeLayout
    {
        public CalculatorEntry()
        {
            InitializeComponent();
            // Subscribe only after InitializeComponent, because that call creates InternalEntry.
            InternalEntry.TextChanged += OnTextChanged;
        }

        public string Text
        {
            get => InternalEntry.Text;
            set
            {
                // Ordinal comparison makes repeated assignments a no-op: setting "12" while the
                // text is already "12" returns without raising PropertyChanged.
                if (string.Equals(Text, value, StringComparison.Ordinal))
                {
                    return;
                }
                InternalEntry.Text = value;
                OnPropertyChanged(nameof(Text));
            }
        }

        public string Placeholder
        {
            set => InternalEntry.Placeholder = value;
        }

        public Section Section
        {
            set
            {
                switch (value)
                {
                    case Section.A:
                        SectionImage.Source = "CalculatorPage/A";
                        break;

                    case Section.B:
                        SectionImage.Source = "CalculatorPage/rbi";
                        break;

                    default:
                        // Any value other than A or B throws, including undefined values cast to
                        // Section.
                        throw new ArgumentOutOfRangeException(nameof(value), value, null);
                }
            }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        /// <summary>
        /// The sender passed on is the inner entry, not this control.
        /// </summary>
        private void OnTextChanged(object sender, TextChangedEventArgs e) =>
            TextChanged?.Invoke(sender, e);
    }
}
