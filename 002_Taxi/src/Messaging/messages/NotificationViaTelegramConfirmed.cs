/*
 * Marker message with no payload for a confirmed notification.
 */
namespace Taxi.Messaging.messages
{
    public class NotificationViaTelegramConfirmed : IMessage
    {
        public NotificationViaTelegramConfirmed()
        {
            // no message
        }
    }
}
