/*
 * Routing effect resolved by name to the platform effect registered as
 * NorvoDex.NoScrollListViewEffect.
 */
namespace Taxi.Effects
{
    using Xamarin.Forms;

    public class NoScrollListViewEffect : RoutingEffect
    {
        public NoScrollListViewEffect() : base("NorvoDex.NoScrollListViewEffect")
        {
            
        }
    }
}
