/*
 * Carries a car arrival time as a string, unparsed.
 */
namespace Taxi.Messaging.messages
{
    public class CarArrivalTimeMessage : IMessage
    {
        public CarArrivalTimeMessage(string carArrivalTime)
        {
            CarArrivalTime = carArrivalTime;
        }

        public string CarArrivalTime { get; }
    }
}
