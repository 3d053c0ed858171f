/*
 * Sets an ExtendedEditor's IsHighlighted to true while its text is non-empty and false once it
 * becomes empty or null, updating on each TextChanged; the handler is added on attach and removed
 * on detach.
 */
namespace Taxi.Behaviors
{
    using Taxi.Controls.Abstract;
    using Xamarin.Forms;

    public class EditorHighlighterBehavior : Behavior<ExtendedEditor>
    {
        protected override void OnAttachedTo(ExtendedEditor bindable)
        {
            bindable.TextChanged += OnTextChanged;
            base.OnAttachedTo(bindable);
        }

        protected override void OnDetachingFrom(ExtendedEditor bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            (sender as ExtendedEditor).IsHighlighted = !string.IsNullOrEmpty(e.NewTextValue);
        }
    }
}
