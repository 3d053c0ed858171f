/*
 * Exposes an effect with no parameters, resolved by its name prefix and class name.
 */
using Xamarin.Forms;

namespace Taxi.Effects
{
    public class AutoSizeWebViewEffect: RoutingEffect
    {
        public AutoSizeWebViewEffect()
            : base("NorvoDex.AutoSizeWebViewEffect")
        {
        }
    }
}
