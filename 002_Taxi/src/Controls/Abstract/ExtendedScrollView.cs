/*
 * A ScrollView with two plain flags for scroll-bar visibility and delaying button touches. They
 * are ordinary fields, not bindable properties, so they cannot be binding targets; setting a new
 * value raises PropertyChanged, and both start false.
 */
namespace Taxi.Controls.Abstract
{
    using Xamarin.Forms;

    public class ExtendedScrollView : ScrollView
    {
        private bool showScrollBars;
        private bool delayButtonsTouches;

        public bool ShowScrollBars
        {
            get => showScrollBars;
            set
            {
                if (showScrollBars == value)
                {
                    return;
                }

                showScrollBars = value;
                OnPropertyChanged();
            }
        }

        public bool DelayButtonsTouches
        {
            get => delayButtonsTouches;
            set
            {
                if (delayButtonsTouches == value)
                {
                    return;
                }

                delayButtonsTouches = value;
                OnPropertyChanged();
            }
        }
    }
}
