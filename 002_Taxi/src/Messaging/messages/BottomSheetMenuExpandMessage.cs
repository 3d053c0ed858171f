/*
 * Carries no data; subscribers react to the message type alone.
 */
namespace Taxi.Messaging.messages
{
    public class BottomSheetMenuExpandMessage : IMessage
    {
    }
}
