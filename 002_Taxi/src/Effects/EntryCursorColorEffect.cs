/*
 * Lets any view carry a cursor Color as an attached property and ties an EntryCursorColorEffect to
 * it. While the color is anything other than Color.Default, one effect instance is attached if
 * none exists. Setting the color back to Color.Default removes it. The color itself stays on the
 * view as the attached value.
 */
using System.Linq;
using Xamarin.Forms;

namespace Taxi.Effects
{
    public class EntryCursorColorEffect : RoutingEffect
    {
        public EntryCursorColorEffect()
            : base("NorvoDex.EntryCursorColorEffect")
        {
        }

        #region CursorColor

        /// <summary>
        /// Color.Default is the default, so a view that never gets a color never gets the effect.
        /// </summary>
        public static readonly BindableProperty CursorColorProperty =
            BindableProperty.CreateAttached(
            "CursorColor",
            typeof(Color),
            typeof(EntryCursorColorEffect),
            Color.Default,
            BindingMode.OneWay,
            null,
            OnCursorColorChanged);

        public static Color GetCursorColor(BindableObject view)
        {
            return (Color)view.GetValue(CursorColorProperty);
        }

        public static void SetCursorColor(BindableObject view, Color value)
        {
            view.SetValue(CursorColorProperty, value);
        }

        private static void OnCursorColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (!(bindable is View view))
            {
                return;
            }

            var cursorColor = (Color)newValue;
            var cursorColorEffect = view.Effects.OfType<EntryCursorColorEffect>().FirstOrDefault();

            // Example: Default→Red adds the effect; Red→Blue keeps the same instance; Blue→Default
            // removes it.
            if (cursorColor != Color.Default && cursorColorEffect == null)
            {
                view.Effects.Add(new EntryCursorColorEffect());
            }

            if (cursorColor == Color.Default && cursorColorEffect != null)
            {
                view.Effects.Remove(cursorColorEffect);
            }
        }

        #endregion
    }
}
