/*
 * Carries a flag saying whether an order can be placed.
 */
namespace Taxi.Messaging.messages
{
    public class CanMakeOrderMessage : IMessage
    {
        public CanMakeOrderMessage(bool canMakeOrder)
        {
            CanMakeOrder = canMakeOrder;
        }
        public bool CanMakeOrder { get; }
    }
}
