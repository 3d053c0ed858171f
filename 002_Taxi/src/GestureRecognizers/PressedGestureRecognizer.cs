/*
 * Defines a gesture recognizer element that holds a bindable Command and CommandParameter and does
 * no gesture handling itself. Each CLR setter skips an unchanged value before SetValue, then
 * raises PropertyChanged. The name comes from the calling member through OnPropertyChanged's
 * default argument, so it is "Command" or "CommandParameter".
 */
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;

namespace Taxi.GestureRecognizers
{
    public class PressedGestureRecognizer : Element, IGestureRecognizer, INotifyPropertyChanged
    {
        #region Command

        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(
                "Command",
                typeof(ICommand),
                typeof(PressedGestureRecognizer),
                null,
                BindingMode.OneWay);

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                // Equals compares references for typical ICommand types, so assigning the same
                // instance again is a no-op.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion

        #region CommandParameter

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(
                "CommandParameter",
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
                OnPropertyChanged();
            }
        }

        #endregion
    }
}
