/*
 * Message carrying one read-only flag, IsCollapsed, set once through the constructor.
 */
namespace Taxi.Messaging.messages
{
    public class BottomSheetMenuStateChangedMessage : IMessage
    {
        public BottomSheetMenuStateChangedMessage(bool isCollapsed)
        {
            IsCollapsed = isCollapsed;
        }
        
        public bool IsCollapsed { get; }
    }
}
