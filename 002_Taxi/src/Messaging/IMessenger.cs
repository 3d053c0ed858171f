/*
 * A typed publish-subscribe contract: Send delivers an IMessage with an optional sender, and each
 * subscriber registers or removes a callback for each message type.
 */
using System;

namespace Taxi.Messaging
{
    public interface IMessenger
    {
        void Send<TMessage>(TMessage message, object sender = null) where TMessage : IMessage;
        void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback) where TMessage : IMessage;
        void Unsubscribe<TMessage>(object subscriber) where TMessage : IMessage;
    }
}
