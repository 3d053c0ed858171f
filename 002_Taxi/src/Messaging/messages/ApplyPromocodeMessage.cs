/*
 * Message carrying one promocode string to subscribers of this type.
 */
namespace Taxi.Messaging.messages
{
    public class ApplyPromocodeMessage : IMessage
    {
        public ApplyPromocodeMessage(string promocode)
        {
            Promocode = promocode;
        }

        public string Promocode { get; }
    }
}
