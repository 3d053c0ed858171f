/*
 * Carries the City value that was chosen.
 */
using Taxi.Model;

namespace Taxi.Messaging.messages
{
    public class CityChangedMessage : IMessage
    {
        public CityChangedMessage(City city)
        {
            City = city;
        }

        public City City { get; }
    }
}
