/*
 * Marker message with no payload for a change in the cached user model.
 */
namespace Taxi.Messaging.messages
{
    public class UserModelChangedInCache : IMessage
    {
        public UserModelChangedInCache() { }
    }
}
