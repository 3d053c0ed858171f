/*
 * Message carrying one height value, fixed at construction, to subscribers.
 */
namespace Taxi.Messaging.messages
{
    public class BottomSheetMenuChangeHeightMessage : IMessage
    {
        public BottomSheetMenuChangeHeightMessage(double height)
        {
            Height = height;
        }
        
        public double Height { get; }
    }
}
