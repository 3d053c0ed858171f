/*
 * A generic behavior that remembers the element it is attached to and keeps its own BindingContext
 * equal to that element's, so bindings declared on the behavior resolve against the element's view
 * model. Attaching records the element and subscribes to its BindingContextChanged; detaching
 * unsubscribes before clearing the element.
 */
namespace Taxi.Behaviors
{
    using System;
    using Xamarin.Forms;

    public class BehaviorBase<T> : Behavior<T> where T : BindableObject
    {
        private T associatedObject;

        public T AssociatedObject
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

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            AssociatedObject = bindable;

            // A null context is not copied, so a context already set on the behavior survives
            // until the element gets one.
            if (bindable.BindingContext != null)
            {
                BindingContext = bindable.BindingContext;
            }

            bindable.BindingContextChanged += OnBindingContextChanged;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            base.OnDetachingFrom(bindable);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            AssociatedObject = null;
        }

        private void OnBindingContextChanged(object sender, EventArgs e)
        {
            OnBindingContextChanged();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            BindingContext = AssociatedObject.BindingContext;
        }
    }
}
