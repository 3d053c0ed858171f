/*
 * Carries the order id of a successful request and whether it is a reserve trip, which defaults to
 * false.
 */
namespace Taxi.Messaging.messages
{
    public class SuccessfulRideRequestMessage : IMessage
    {
        public SuccessfulRideRequestMessage(string orderId, bool reserveTrip = false)
        {
            OrderId = orderId;
            IsReserveTrip = reserveTrip;
        }

        public string OrderId { get; }

        public bool IsReserveTrip { get; }
    }
}
