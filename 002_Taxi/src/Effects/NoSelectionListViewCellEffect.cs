/*
 * Routing effect resolved by name to the platform effect registered as
 * NorvoDex.NoSelectionListViewCellEffect.
 */
namespace Taxi.Effects
{
    using Xamarin.Forms;

    public class NoSelectionListViewCellEffect : RoutingEffect
    {
        public NoSelectionListViewCellEffect() : base("NorvoDex.NoSelectionListViewCellEffect")
        {
            
        }
    }
}
