/*
 * A reusable overlay built on an AbsoluteLayout whose child elements come from XAML; it shows a
 * loading indicator, or a retry area with an error message and a button. Five bindable properties
 * hold the state. Property changes pass through the OnPropertyChanged override, which copies four
 * of the values onto the named child elements. A click on the retry button first raises
 * ButtonClicked and then runs ButtonCommand if the command allows it.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Taxi.Controls
{
    public partial class ExtLoadingIndicator : AbsoluteLayout
    {
        #region Static Fields

        /// <summary>
        /// Every bindable property here defaults to two-way binding, so a value set on the control
        /// is written back to a bound source as well as read from it.
        /// </summary>
        public static readonly BindableProperty ShowLoadingProperty = BindableProperty.Create(
                                                                            propertyName: nameof(ShowLoading),
                                                                            returnType: typeof(bool),
                                                                            declaringType: typeof(ExtLoadingIndicator),
                                                                            defaultValue: false,
                                                                            defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ShowRetryProperty = BindableProperty.Create(
                                                                        propertyName: nameof(ShowRetry),
                                                                        returnType: typeof(bool),
                                                                        declaringType: typeof(ExtLoadingIndicator),
                                                                        defaultValue: false,
                                                                        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ErrorMessageProperty = BindableProperty.Create(
                                                                        propertyName: nameof(ErrorMessage),
                                                                        returnType: typeof(string),
                                                                        declaringType: typeof(ExtLoadingIndicator),
                                                                        defaultValue: default(string),
                                                                        defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ButtonTextProperty = BindableProperty.Create(
                                                                        propertyName: nameof(ButtonText),
                                                                        returnType: typeof(string),
                                                                        declaringType: typeof(ExtLoadingIndicator),
                                                                        defaultValue: default(string),
                                                                        defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// The command is not copied into any child element; it is read only when the retry button
        /// is clicked.
        /// </summary>
        public static readonly BindableProperty ButtonCommandProperty = BindableProperty.Create(
                                                                            propertyName: nameof(ButtonCommand),
                                                                            returnType: typeof(ICommand),
                                                                            declaringType: typeof(ExtLoadingIndicator),
                                                                            defaultValue: null,
                                                                            defaultBindingMode: BindingMode.TwoWay);

        #endregion

        public ExtLoadingIndicator()
        {
            // InitializeComponent creates the XAML children, including RetryButton, so the Clicked
            // subscription must come after it.
            InitializeComponent();
            RetryButton.Clicked += OnButtonClicked;
        }

        #region properties

        public bool ShowLoading
        {
            get { return (bool)GetValue(ShowLoadingProperty); }
            set
            {
                // Values applied by a binding go through SetValue on the bindable property rather
                // than this setter, so this early return only covers direct assignments.
                if (ShowLoading == value)
                    return;

                SetValue(ShowLoadingProperty, value);
                // Raising the change by name reaches the override below, which sets the indicator
                // container's visibility from this flag.
                OnPropertyChanged(nameof(ShowLoading));
            }
        }

        public bool ShowRetry
        {
            get { return (bool)GetValue(ShowRetryProperty); }
            set
            {
                if (ShowRetry == value)
                    return;

                SetValue(ShowRetryProperty, value);
                OnPropertyChanged(nameof(ShowRetry));
            }
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set
            {
                // The ordinal comparison is case-sensitive, so changing "Error" to "error" counts
                // as a change and is stored.
                if (string.Equals(ErrorMessage, value, StringComparison.Ordinal))
                    return;

                SetValue(ErrorMessageProperty, value);
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        public string ButtonText
        {
            get { return (string)GetValue(ButtonTextProperty); }
            set
            {
                // An unchanged caption returns early; any other value, null included, is stored
                // and then copied onto RetryButton.Text by the override below.
                if (string.Equals(ButtonText, value, StringComparison.Ordinal))
                    return;

                SetValue(ButtonTextProperty, value);
                OnPropertyChanged(nameof(ButtonText));
            }
        }

        public ICommand ButtonCommand
        {
            get { return (ICommand)GetValue(ButtonCommandProperty); }
            set
            {
                // The static object.Equals treats two nulls as equal, so assigning null when no
                // command is set returns early; otherwise the current command's own Equals
                // decides.
                if (Equals(ButtonCommand, value))
                    return;

                SetValue(ButtonCommandProperty, value);
                OnPropertyChanged(nameof(ButtonCommand));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised on every retry click, whether or not a command is set or can execute.
        /// </summary>
        public event EventHandler<EventArgs> ButtonClicked;

        /// <summary>
        /// The event is raised before the command runs, so subscribers see the click first. The
        /// click arguments are passed as the command parameter, and the command runs only when it
        /// reports it can.
        /// </summary>
        void OnButtonClicked(object sender, EventArgs args)
        {
            ButtonClicked?.Invoke(sender, args);
            // When ButtonCommand is null, the null-conditional yields null, and null == true is
            // false, so nothing runs and no exception is thrown.
            if (ButtonCommand?.CanExecute(args) == true) ButtonCommand.Execute(args);
        }

        #endregion Events

        #region OnPropertyChanged

        protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call runs first, so PropertyChanged subscribers are notified before the
            // child elements are updated.
            base.OnPropertyChanged(propertyName);

            // The names match because each bindable property was created with nameof its CLR
            // property. A null or unrelated name falls through every branch, and ButtonCommand has
            // no branch at all.
            if (propertyName == ShowLoadingProperty.PropertyName)
                ActivityIndicatorContainer.IsVisible = ShowLoading;

            else if (propertyName == ShowRetryProperty.PropertyName)
                RetryContainer.IsVisible = ShowRetry;

            else if (propertyName == ErrorMessageProperty.PropertyName)
                ErrorLabel.Text = ErrorMessage;

            else if (propertyName == ButtonTextProperty.PropertyName)
                RetryButton.Text = ButtonText;
        }

        #endregion OnPropertyChanged
    }
}
