/*
 * Turns a ListView's ItemSelected events into calls of a bindable ICommand, optionally running the
 * event args through a bindable IValueConverter first. Attaching stores the list and subscribes to
 * its BindingContextChanged and ItemSelected events; detaching removes both handlers and clears
 * the stored list. Because the behavior's BindingContext follows the list's, Command and Converter
 * can be bound to the list's view model.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Taxi.Behaviors
{
    public class ListViewSelectedItemBehavior : Behavior<ListView>
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
                                                            nameof(Command),
                                                            typeof(ICommand),
                                                            typeof(ListViewSelectedItemBehavior));

        /// <summary>
        /// Registered under the name Converter, which is the name bindings and styles must use.
        /// </summary>
        public static readonly BindableProperty InputConverterProperty = BindableProperty.Create(
                                                                                    nameof(Converter),
                                                                                    typeof(IValueConverter),
                                                                                    typeof(ListViewSelectedItemBehavior));

        /// <summary>
        /// Null before attach and after detach.
        /// </summary>
        private ListView associatedObject;

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set
            {
                // Uses object.Equals, so assigning the same command instance, or null over null,
                // changes nothing and raises no notification.
                if (Equals(Command, value))
                {
                    return;
                }

                SetValue(CommandProperty, value);
                OnPropertyChanged();
            }
        }

        public IValueConverter Converter
        {
            get => (IValueConverter)GetValue(InputConverterProperty);
            set
            {
                if (Equals(Converter, value))
                {
                    return;
                }

                SetValue(InputConverterProperty, value);
                OnPropertyChanged();
            }
        }

        public ListView AssociatedObject
        {
            get => associatedObject;
            private set
            {
                if (Equals(associatedObject, value))
                {
                    return;
                }

                associatedObject = value;
                OnPropertyChanged();
            }
        }

        protected override void OnAttachedTo(ListView bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;
            // The list's current context is not copied here; BindingContext changes only when the
            // list raises BindingContextChanged.
            bindable.BindingContextChanged += OnBindingContextChanged;

            bindable.ItemSelected += OnListViewItemSelected;
        }

        protected override void OnDetachingFrom(ListView bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            bindable.ItemSelected -= OnListViewItemSelected;
            AssociatedObject = null;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        private void OnListViewItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // With no command, selections are ignored and the converter is never called.
            if (Command == null)
            {
                return;
            }

            // The converter receives the whole SelectedItemChangedEventArgs, not the item, with
            // object as the target type and a null parameter and culture; without a converter the
            // args themselves are passed. ItemSelected also fires when the selection is cleared, so
            // the args may hold a null item.
            var parameter = Converter != null ? Converter.Convert(e, typeof(object), null, null) : e;

            // CanExecute and Execute get the same converted value, so the command can decline, for
            // example, the null item sent when the selection is cleared.
            if (Command.CanExecute(parameter))
            {
                Command.Execute(parameter);
            }
        }

        /// <summary>
        /// Reached from the list's handler, which is subscribed only while attached, so
        /// AssociatedObject is set on that path.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
