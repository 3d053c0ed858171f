/*
 * Message carrying one flag, IsDraggable, fixed at construction and read-only afterwards.
 */
namespace Taxi.Messaging.messages
{
    public class BottomSheetMenuIsDraggableMessage : IMessage
    {
        public BottomSheetMenuIsDraggableMessage(bool isDraggable)
        {
            IsDraggable = isDraggable;
        }
        
        public bool IsDraggable { get; }
    }
}
