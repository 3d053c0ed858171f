/*
 * Keyboard-showing message whose optional integer Value defaults to 0.
 */
namespace Taxi.Messaging.messages
{
    public class ShowKeyboardMessage : IMessage
    {
        public ShowKeyboardMessage(
            int value = default)
           =>
                Value = value;

        public int Value { get; }
    }
}
