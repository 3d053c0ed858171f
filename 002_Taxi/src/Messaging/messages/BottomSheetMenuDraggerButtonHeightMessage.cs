/*
 * Message carrying a single height value, exposed as DraggerButtonHeight, from sender to
 * subscribers.
 */
namespace Taxi.Messaging.messages
{
    public class BottomSheetMenuDraggerButtonHeightMessage : IMessage
    {
        public BottomSheetMenuDraggerButtonHeightMessage(double height)
        {
            DraggerButtonHeight = height;
        }
        
        public double DraggerButtonHeight { get; }
    }
}
