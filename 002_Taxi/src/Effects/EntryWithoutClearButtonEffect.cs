/*
 * Routing effect resolved by name to the platform effect registered as
 * NorvoDex.EntryWithoutClearButtonEffect.
 */
namespace Taxi.Effects
{
    using Xamarin.Forms;

    public class EntryWithoutClearButtonEffect : RoutingEffect
    {
        public EntryWithoutClearButtonEffect() : base("NorvoDex.EntryWithoutClearButtonEffect")
        {
            
        }
    }
}
