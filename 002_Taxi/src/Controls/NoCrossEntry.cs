/*
 * Declares an Entry subclass with an empty constructor and no added members of its own.
 */
using Xamarin.Forms;

namespace Taxi.Controls
{
    public class NoCrossEntry : Entry
    {
        public NoCrossEntry()
        {
        }
    }
}
