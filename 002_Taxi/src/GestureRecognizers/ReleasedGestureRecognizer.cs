/*
 * Defines a gesture recognizer element with a bindable Command and CommandParameter. The setters
 * return early when the value is unchanged; otherwise they store it and raise PropertyChanged with
 * the property's name given explicitly. The default binding modes match the pressed recognizer:
 * OneWay for Command and TwoWay for CommandParameter.
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Taxi.GestureRecognizers
{
    public class ReleasedGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        #region Command

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                nameof(Command),
                typeof(ICommand),
                typeof(PressedGestureRecognizer),
                null,
                BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                // The name is passed with nameof, so renaming the property keeps the raised name
                // in step.
                OnPropertyChanged(nameof(Command));
            }
        }

        #endregion

        #region CommandParameter

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                nameof(CommandParameter),
                typeof(object),
                typeof(PressedGestureRecognizer),
                null,
                BindingMode.TwoWay);

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set
            {
                if (Equals(CommandParameter, value))
                {
                    return;
                }

                SetValue(CommandParameterProperty, value);
                OnPropertyChanged(nameof(CommandParameter));
            }
        }

        #endregion
    }
}
