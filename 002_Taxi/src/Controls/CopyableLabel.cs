/*
 * A Label subclass that adds no members; its empty constructor only runs the base one.
 */
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class CopyableLabel : Label
    {
        public CopyableLabel()
        {
        }
    }
}
