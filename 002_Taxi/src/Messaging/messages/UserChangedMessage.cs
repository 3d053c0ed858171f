/*
 * Carries the UserModel that changed, exactly as it was given.
 */
using Taxi.Model.ServerModel;

namespace Taxi.Messaging.messages
{
    public class UserChangedMessage : IMessage
    {
        public UserChangedMessage(UserModel user)
        {
            User = user;
        }

        public UserModel User { get; }
    }
}
