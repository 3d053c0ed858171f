/*
 * Carries an order id to cancel; ManualCancel defaults to true when omitted.
 */
namespace Taxi.Messaging.messages
{
    public class CancelOrderMessage : IMessage
    {
        public CancelOrderMessage(string orderId, bool manualCancel = true)
        {
            OrderId = orderId;
            ManualCancel = manualCancel;
        }

        public string OrderId { get; }

        public bool ManualCancel { get; }
    }
}
