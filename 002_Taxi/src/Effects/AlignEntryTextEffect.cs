/*
 * Lets any view carry a TextAlignment as an attached property and ties an AlignEntryTextEffect to
 * it. The change handler adds one effect instance when the value moves away from Start and none is
 * attached yet. It removes that instance when the value goes back to Start. The effect itself
 * holds no value; the alignment stays on the view.
 */
using System.Linq;
using Xamarin.Forms;

namespace Taxi.Effects
{
    public class AlignEntryTextEffect : RoutingEffect
    {
        public AlignEntryTextEffect()
            : base("NorvoDex.AlignEntryTextEffect")
        {
        }

        #region TextAlignment

        /// <summary>
        /// Start is the default, so setting Start on a fresh view raises no change callback and
        /// attaches no effect.
        /// </summary>
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.CreateAttached(
        "TextAlignment",
        typeof(TextAlignment),
        typeof(AlignEntryTextEffect),
        TextAlignment.Start,
        BindingMode.OneWay,
        null,
        OnTextAlignmentChanged);

        public static TextAlignment GetTextAlignment(BindableObject view)
        {
            return (TextAlignment)view.GetValue(TextAlignmentProperty);
        }

        public static void SetTextAlignment(BindableObject view, TextAlignment value)
        {
            view.SetValue(TextAlignmentProperty, value);
        }

        private static void OnTextAlignmentChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Bindables that are not Views have no Effects list, so the value is stored but
            // nothing else happens.
            if (!(bindable is View view))
            {
                return;
            }

            var textAlign = (TextAlignment)newValue;
            // Example: Start→End adds an effect; End→Center finds it and adds nothing;
            // Center→Start removes it.
            var alignEntryTextEffect = view.Effects.OfType<AlignEntryTextEffect>().FirstOrDefault();

            if (textAlign != TextAlignment.Start && alignEntryTextEffect == null)
            {
                view.Effects.Add(new AlignEntryTextEffect());
            }

            if (textAlign == TextAlignment.Start && alignEntryTextEffect != null)
            {
                view.Effects.Remove(alignEntryTextEffect);
            }
        }

        #endregion
    }
}
