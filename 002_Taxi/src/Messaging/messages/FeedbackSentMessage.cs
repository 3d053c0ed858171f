/*
 * Marker message with no payload for sent feedback.
 */
namespace Taxi.Messaging.messages
{
    public class FeedbackSentMessage : IMessage
    {
        public FeedbackSentMessage()
        {
            // no message
        }
    }
}
