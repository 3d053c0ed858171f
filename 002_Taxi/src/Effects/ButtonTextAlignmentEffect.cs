/*
 * Lets any view carry a TextAlignment as an attached property and ties a ButtonTextAlignmentEffect
 * to it. Unlike the entry variant, the neutral value here is Center. A change away from Center
 * adds one effect instance if none is attached. A return to Center removes it, so no effect is
 * present while alignment is at its default.
 */
using System.Linq;
using Xamarin.Forms;

namespace Taxi.Effects
{
    public class ButtonTextAlignmentEffect : RoutingEffect
    {
        public ButtonTextAlignmentEffect()
            : base("NorvoDex.ButtonTextAlignmentEffect")
        {
        }

        #region TextAlignment

        /// <summary>
        /// Center is the default, so assigning Center before any other value fires no callback and
        /// attaches nothing.
        /// </summary>
        public static readonly BindableProperty TextAlignmentProperty =
            BindableProperty.CreateAttached(
        "TextAlignment",
        typeof(TextAlignment),
        typeof(ButtonTextAlignmentEffect),
        TextAlignment.Center,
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
            // Values set on non-View bindables are kept but have no Effects list to act on.
            if (!(bindable is View view))
            {
                return;
            }

            var textAlign = (TextAlignment)newValue;
            // Example: Center→Start adds the effect; Start→End reuses it; End→Center removes it.
            var buttonTextAlign = view.Effects.OfType<ButtonTextAlignmentEffect>().FirstOrDefault();

            if (textAlign != TextAlignment.Center && buttonTextAlign == null)
            {
                view.Effects.Add(new ButtonTextAlignmentEffect());
            }

            if (textAlign == TextAlignment.Center && buttonTextAlign != null)
            {
                view.Effects.Remove(buttonTextAlign);
            }
        }

        #endregion
    }
}
