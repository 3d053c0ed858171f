/*
 * Marker message with no payload for a changed options list.
 */
namespace Taxi.Messaging.messages
{
    public class RideOptionsListChangedMessage : IMessage
    {
        public RideOptionsListChangedMessage() { }
    }
}
