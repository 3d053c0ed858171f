/*
 * Keyboard-hiding message whose optional integer Value defaults to 0.
 */
namespace Taxi.Messaging.messages
{
    public class HideKeyboardMessage : IMessage
    {
        public HideKeyboardMessage(
            int value = default)
            =>
                Value = value;

        public int Value { get; }
    }
}
