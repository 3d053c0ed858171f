/*
 * Holds the sender and the value of a gesture event as untyped objects.
 */
#pragma warning disable SA1649 // file name should match first type name
namespace Taxi.GestureRecognizers
#pragma warning restore SA1649 // file name should match first type name
{
    public class GestureEventArgs
    {
        public object Sender { get; set; }

        public object Value { get; set; }
    }
}
