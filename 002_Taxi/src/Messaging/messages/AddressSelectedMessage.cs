namespace Taxi.Messaging.messages
{
    using Model;

    /// <summary>
    /// Message carrying a selected address as <see cref="IPointOfInterest"/>.
    /// </summary>
    public class AddressSelectedMessage : IMessage
    {
        /// <summary>
        /// Selected point may be either a SearchPoint or a UserPoint.
        /// </summary>
        public AddressSelectedMessage(IPointOfInterest address)
        {
            Address = address;
        }

        public IPointOfInterest Address { get; }
    }
}
