/*
 * A ListView with three boolean flags held in plain fields, each raising PropertyChanged only when
 * its value actually changes. HighlightScrollIndicators raises HighlightScrollIndicatorsEvent,
 * passing the list itself as sender. Subscribers decide what the highlight does. With no
 * subscriber the call has no effect.
 */
using System;
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class ExtendedListView : ListView
    {
        /// <summary>
        /// All three flags start false. Because they are plain fields rather than bindable
        /// properties, they can be set from code but cannot be binding targets.
        /// </summary>
        private bool _scrollingEnabled;

        private bool _scrollbarFadingEnabled;

        private bool _delayContentTouches;

        public bool ScrollingEnabled
        {
            get => _scrollingEnabled;
            set
            {
                if (_scrollingEnabled == value)
                {
                    return;
                }

                _scrollingEnabled = value;
                OnPropertyChanged(nameof(ScrollingEnabled));
            }
        }

        public bool ScrollbarFadingEnabled
        {
            get => _scrollbarFadingEnabled;
            set
            {
                if (_scrollbarFadingEnabled == value)
                {
                    return;
                }

                _scrollbarFadingEnabled = value;
                OnPropertyChanged(nameof(ScrollbarFadingEnabled));
            }
        }

        public bool DelayContentTouches
        {
            get => _delayContentTouches;
            set
            {
                if (_delayContentTouches == value)
                {
                    return;
                }

                _delayContentTouches = value;
                OnPropertyChanged(nameof(DelayContentTouches));
            }
        }

        public event HighlightScrollIndicatorsEventHandler HighlightScrollIndicatorsEvent;

        public void HighlightScrollIndicators()
        {
            // Builds a new EventArgs on every call; the null-conditional invoke skips the call
            // when nobody is subscribed.
            HighlightScrollIndicatorsEvent?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// The delegate is nested, so outside code names it
        /// ExtendedListView.HighlightScrollIndicatorsEventHandler.
        /// </summary>
        public delegate void HighlightScrollIndicatorsEventHandler(object sender, EventArgs args);
    }
}
