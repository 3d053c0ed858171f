/*
 * Builds a rounded text field from views stacked in a RelativeLayout: a RoundedView background, a
 * padded container holding a NoCrossEntry, a left icon, a hidden send button and a hidden
 * disabled-state image. Most public properties and events forward straight to one of those
 * children, so callers never handle them directly. When Autohighlight is on, focus events from the
 * inner entry switch the background's border between BorderColor and white. When IsSmsEntry is
 * set, a change to IsEnabled switches the whole control between its normal look and the disabled
 * image.
 */
using System;
using Taxi.Controls.Abstract;
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class RegisterPageRoundedEntry : ContentView
    {
        /// <summary>
        /// The inner text field; Text, Placeholder, Keyboard, alignment, font size, focus and the
        /// Completed, TextChanged and EntryFocusEvent events all pass through to it.
        /// </summary>
        private readonly NoCrossEntry _entry;
        /// <summary>
        /// Wraps the entry so EntryPadding can inset it; it is hidden together with the left image
        /// when an SMS entry is disabled.
        /// </summary>
        private readonly ContentView _entryContrainer;
        private readonly RoundedView _backgroundView;
        private readonly Button _rightButton;
        private readonly Image _leftImage;
        private readonly Image _disabledBackgroundImage;

        private bool _autohighlight;
        /// <summary>
        /// Border colour applied on focus when Autohighlight is on; unfocusing always resets the
        /// border to white instead.
        /// </summary>
        private Color _borderColor = Color.White;
        /// <summary>
        /// Read only by OnPropertyChanged, where it decides whether IsEnabled changes swap in the
        /// disabled image.
        /// </summary>
        private bool _isSmsEntry;

        public RegisterPageRoundedEntry()
        {
            // RelativeLayout draws later children on top, so the add order sets the stacking:
            // background, entry container, left image, send button, then the disabled image
            // covering everything.
            var layout = new RelativeLayout();
            _backgroundView = new RoundedView
            {
                BackgroundColor = Color.White
            };

            layout.Children.Add(_backgroundView,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(arg => arg.Width),
                Constraint.RelativeToParent(arg => arg.Height));

            _entryContrainer = new ContentView();

            layout.Children.Add(_entryContrainer,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(arg => arg.Width),
                Constraint.RelativeToParent(arg => arg.Height));

            _entry = new NoCrossEntry
            {
                TextColor = Color.Black
            };
            _entry.Focused += InternalEntry_OnFocused;
            _entry.Unfocused += InternalEntry_OnUnfocused;

            _leftImage = new Image();

            // The icon sits 12 units from the left, 16 wide and full height; the entry container
            // spans the whole width underneath it, so only EntryPadding keeps the text clear of
            // the icon.
            layout.Children.Add(_leftImage,
                Constraint.Constant(12),
                Constraint.Constant(0),
                Constraint.Constant(16),
                Constraint.RelativeToParent(arg => arg.Height));

            _rightButton = new Button
            {
                Image = "RegisterPage/Send",
                BackgroundColor = Color.Transparent
            };

            // X is the width minus the 32-unit button minus an 8-unit margin; for a 300-wide
            // control the button spans 260 to 292.
            layout.Children.Add(_rightButton,
                Constraint.RelativeToParent(arg => arg.Width - 32f - 8f),
                Constraint.Constant(0),
                Constraint.Constant(32),
                Constraint.RelativeToParent(arg => arg.Height));

            // Stays hidden until ShowSendButton is set to true; its clicks reach callers through
            // RightButtonClicked.
            _rightButton.IsVisible = false;

            _entryContrainer.Content = _entry;

            // Full-size overlay shown in place of the field when an SMS entry is disabled.
            _disabledBackgroundImage = new Image
            {
                Source = "SmsDisabled",
                IsVisible = false
            };

            layout.Children.Add(_disabledBackgroundImage,
                Constraint.Constant(0),
                Constraint.Constant(0),
                Constraint.RelativeToParent(arg => arg.Width),
                Constraint.RelativeToParent(arg => arg.Height));

            Content = layout;
        }

        /// <summary>
        /// Handlers are attached straight to the button's Clicked event, so the sender they receive
        /// is the inner Button, not this control.
        /// </summary>
        public event EventHandler RightButtonClicked
        {
            add { _rightButton.Clicked += value; }
            remove { _rightButton.Clicked -= value; }
        }

        /// <summary>
        /// Write-only, like ShowSendButton, CornerRadius, FontSize and BorderWidth: each copies the
        /// value to a child and raises no change notification, so none of them can be read back.
        /// </summary>
        public FileImageSource LeftImageSource
        {
            set
            {
                _leftImage.Source = value;
            }
        }

        public bool ShowSendButton
        {
            set
            {
                _rightButton.IsVisible = value;
            }
        }

        /// <summary>
        /// The equality check stops a repeated value from raising PropertyChanged again;
        /// Placeholder, Keyboard, Text and HorizontalTextAlignment follow the same pattern.
        /// </summary>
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
            get
            {
                return _entry.Placeholder;
            }
            set
            {
                // Ordinal comparison treats null and empty as different, so switching from one to
                // the other still goes through.
                if(string.Equals(Placeholder, value, StringComparison.Ordinal))
                    return;

                _entry.Placeholder = value;
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        public Keyboard Keyboard
        {
            set
            {
                // The static object.Equals accepts a null Keyboard on either side without
                // throwing.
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

        /// <summary>
        /// Returns the inner entry's Focus result, so false means the entry did not take focus.
        /// </summary>
        public bool EntryFocus()
        {
            return _entry.Focus();
        }

        /// <summary>
        /// Like TextChanged below, handlers attach to the inner entry, so their sender is that
        /// entry rather than this control.
        /// </summary>
        public event EventHandler Completed
        {
            add { _entry.Completed += value; }
            remove { _entry.Completed -= value; }
        }

        public event EventHandler<TextChangedEventArgs> TextChanged
        {
            add { _entry.TextChanged += value; }
            remove { _entry.TextChanged -= value; }
        }

        /// <summary>
        /// Reads and writes the inner entry directly, so typed text shows up here without syncing;
        /// PropertyChanged for Text is raised only through this setter, not when the user types.
        /// </summary>
        public string Text
        {
            set
            {
                if(string.Equals(Text, value, StringComparison.Ordinal))
                    return;

                _entry.Text = value;
                OnPropertyChanged(nameof(Text));
            }
            get
            {
                return _entry.Text;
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

        public double CornerRadius
        {
            set{
                _backgroundView.CornerRadius = value;
            }
        }

        public double FontSize
        {
            set{
                _entry.FontSize = value;
            }
        }

        /// <summary>
        /// Both animation methods forward to the background RoundedView, which decides what length
        /// and color do.
        /// </summary>
        public void StartAnimation(int length, Color color)
        {
            _backgroundView.StartAnimation(length, color);
        }

        public void ResetAnimation()
        {
            _backgroundView.ResetAnimation();
        }

        /// <summary>
        /// The getter is private and only the focus handler reads the value, so a change made while
        /// the entry is focused shows on the next focus.
        /// </summary>
        public Color BorderColor
        {
            private get
            {
                return _borderColor;
            }
            set
            {
                if(_borderColor == value)
                    return;

                _borderColor = value;
                OnPropertyChanged(nameof(BorderColor));
            }
        }

        public double BorderWidth
        {
            set
            {
                _backgroundView.BorderWidth = value;
            }
        }

        /// <summary>
        /// Off by default; while it is off, focus changes leave the border untouched.
        /// </summary>
        public bool Autohighlight
        {
            private get
            {
                return _autohighlight;
            }
            set
            {
                if(_autohighlight == value)
                    return;

                _autohighlight = value;
                OnPropertyChanged(nameof(Autohighlight));
            }
        }

        /// <summary>
        /// Shares the inner entry's Focused event with any EntryFocusEvent handlers, so both run on
        /// every focus.
        /// </summary>
        private void InternalEntry_OnFocused(object sender, FocusEventArgs e)
        {
            if(!Autohighlight)
                return;
            
            _backgroundView.BorderColor = BorderColor;
        }

        private void InternalEntry_OnUnfocused(object sender, FocusEventArgs e)
        {
            if(!Autohighlight)
                return;

            // Restores white whatever border colour was in effect before the entry was focused.
            _backgroundView.BorderColor = Color.White;
        }

        public event EventHandler<FocusEventArgs> EntryFocusEvent
        {
            add { _entry.Focused += value; }
            remove { _entry.Focused -= value; }
        }

        /// <summary>
        /// Must be true before IsEnabled changes, because only the IsEnabled notification applies
        /// the SMS look; setting this flag alone changes nothing visible.
        /// </summary>
        public bool IsSmsEntry
        {
            private get
            {
                return _isSmsEntry;
            }
            set
            {
                if(_isSmsEntry == value)
                    return;

                _isSmsEntry = value;
                OnPropertyChanged(nameof(IsSmsEntry));
            }
        }

        /// <summary>
        /// The base call raises PropertyChanged before any views are swapped below.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only the property name is compared, and entries that are not SMS entries ignore
            // enabled changes here.
            if(propertyName == IsEnabledProperty.PropertyName && IsSmsEntry)
            {
                if(IsEnabled)
                {
                    _backgroundView.BackgroundColor = Color.White;
                    _entryContrainer.IsVisible = true;
                    _leftImage.IsVisible = true;
                    _disabledBackgroundImage.IsVisible = false;
                }
                else
                {
                    // When disabled, the white background, entry and icon disappear so the
                    // SmsDisabled image shows alone; the send button keeps whatever visibility
                    // ShowSendButton gave it.
                    _backgroundView.BackgroundColor = Color.Transparent;
                    _entryContrainer.IsVisible = false;
                    _leftImage.IsVisible = false;
                    _disabledBackgroundImage.IsVisible = true;
                }
            }
        }
    }
}
