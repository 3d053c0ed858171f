/*
 * Builds a rounded text field from three layers stacked in a RelativeLayout: a white RoundedView
 * background, a coloured RoundedView overlay that starts at zero width, and a padded container
 * holding a plain Entry. Placeholder and Text are bindable properties whose change callbacks push
 * values into the inner entry, while the entry's TextChanged writes typed text back into
 * TextProperty, so both sides stay in step. StartAnimation stretches the overlay across the
 * background over ten seconds, then collapses it again. Keyboard, alignment, text colour, corner
 * radius and padding forward to the matching child.
 */
using System;
using System.Threading.Tasks;
using Taxi.Controls.Abstract;
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class RoundedEntry : ContentView
    {
        /// <summary>
        /// Two-way by default; the property name is taken from the Placeholder expression. A value
        /// set through a binding or style reaches the inner entry as well.
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create<RoundedEntry, string>(rentry => rentry.Placeholder, defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((RoundedEntry)bindable)._entry.Placeholder = newValue);

        /// <summary>
        /// Works the same way as PlaceholderProperty, but the inner entry's TextChanged also writes
        /// into it, so values flow both ways. Setting a bindable property to the value it already
        /// holds raises no callback, so the round trip from entry to property and back to entry
        /// stops after one pass.
        /// </summary>
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create<RoundedEntry, string>(rentry => rentry.Text, defaultValue: null, defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((RoundedEntry)bindable)._entry.Text = newValue);

        private readonly Entry _entry;
        private readonly ContentView _entryContrainer;
        /// <summary>
        /// Overlay drawn between the background and the entry; its zero-width constraint keeps it
        /// invisible until StartAnimation runs.
        /// </summary>
        private readonly RoundedView _animationView;
        private readonly RoundedView _backgroundView;

        public RoundedEntry()
        {
            RelativeLayout layout = new RelativeLayout();
            _backgroundView = new RoundedView
            {
                CornerRadius = 20,
                BackgroundColor = Color.White
            };

            layout.Children.Add(_backgroundView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(arg => arg.Width),
                Constraint.RelativeToParent(arg => arg.Height));

            _animationView = new RoundedView
            {
                CornerRadius = 20,
                BackgroundColor = Color.FromHex("35d9ff")
            };

            // The width constraint is 0, the same size ResetAnimation returns the overlay to.
            layout.Children.Add(_animationView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(arg => arg.Height));

            // Added after the overlay, so the entry draws above it and stays readable while the
            // overlay fills.
            _entryContrainer = new ContentView();

            layout.Children.Add(_entryContrainer,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(arg => arg.Width),
                Constraint.RelativeToParent(arg => arg.Height));

            _entry = new Entry();
            // Typed text is stored as well, so a two-way binding gets it back.
            _entry.TextChanged += (sender, args) => SetValue(TextProperty, args.NewTextValue);
            _entryContrainer.Content = _entry;

            Content = layout;
        }

        public Thickness EntryPadding
        {
            set
            {
                if(EntryPadding == value)
                    return;

                _entryContrainer.Padding = value;
                OnPropertyChanged(nameof(EntryPadding));
            }
            get
            {
                return _entryContrainer.Padding;
            }
        }

        public string Placeholder
        {
            set
            {
                // Compares against the stored bindable value; null and empty count as different
                // under ordinal comparison.
                if(string.Equals(Placeholder, value, StringComparison.Ordinal))
                    return;

                SetValue(PlaceholderProperty, value);
                _entry.Placeholder = value;
                OnPropertyChanged(nameof(Placeholder));
            }
            get
            {
                return (string)GetValue(PlaceholderProperty);
            }
        }

        public Keyboard Keyboard
        {
            set
            {
                if(Equals(Keyboard, value))
                    return;

                _entry.Keyboard = value;
                OnPropertyChanged(nameof(Keyboard));
            }
            get
            {
                return _entry.Keyboard;
            }
        }

        public bool EntryFocus()
        {
            return _entry.Focus();
        }

        public event EventHandler Completed
        {
            add { _entry.Completed += value; }
            remove { _entry.Completed -= value; }
        }

        /// <summary>
        /// Handlers attach to the inner entry, so their sender is that Entry, and they fire both
        /// for typed text and for values pushed in through TextProperty.
        /// </summary>
        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            add { _entry.TextChanged += value; }
            remove { _entry.TextChanged -= value; }
        }

        public string Text
        {
            set
            {
                if(string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                // The getter reads TextProperty, which TextChanged keeps up with typed text.
                SetValue(TextProperty, value);
                _entry.Text = value;
                OnPropertyChanged(nameof(Text));
            }
            get
            {
                return (string)GetValue(TextProperty);
            }
        }

        public TextAlignment HorizontalTextAlignment
        {
            set
            {
                if(HorizontalTextAlignment == value)
                    return;

                _entry.HorizontalTextAlignment = value;
                OnPropertyChanged(nameof(HorizontalTextAlignment));
            }
            get
            {
                return _entry.HorizontalTextAlignment;
            }
        }

        /// <summary>
        /// LayoutTo animates the overlay to the background's current bounds: for a 300 by 40
        /// background it grows from 0 to 300 wide over 10000 ms at constant speed. The returned
        /// task completes only after the reset that follows.
        /// </summary>
        public async Task StartAnimation()
        {
            await _animationView.LayoutTo(_backgroundView.Bounds, 10000, Easing.Linear);
            ResetAnimation();
        }

        /// <summary>
        /// Collapses the overlay back to zero width at the background's current height, which hides
        /// it again.
        /// </summary>
        private void ResetAnimation()
        {
            _animationView.Layout(new Rectangle(0, 0, 0, _backgroundView.Height));
        }

        /// <summary>
        /// Only the background's radius changes; the overlay keeps the radius of 20 set in the
        /// constructor.
        /// </summary>
        public double CornerRadius
        {
            get
            {
                return _backgroundView.CornerRadius;
            }
            set
            {
                if(CornerRadius == value)
                    return;

                _backgroundView.CornerRadius = value;
                OnPropertyChanged(nameof(CornerRadius));
            }
        }

        /// <summary>
        /// Forwards to the inner entry; this control sets no colour of its own, so the Entry
        /// default applies until a value is set.
        /// </summary>
        public Color TextColor
        {
            get
            {
                return _entry.TextColor;
            }
            set
            {
                if(TextColor == value)
                    return;

                _entry.TextColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
    }
}
