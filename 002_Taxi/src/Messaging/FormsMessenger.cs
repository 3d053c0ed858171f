/*
 * Routes typed app messages through Xamarin.Forms MessagingCenter, using each message type's full
 * name as the channel key so senders and subscribers of the same type meet.
 */
namespace Taxi.Messaging
{
    using System;
    using Xamarin.Forms;

    public class FormsMessenger : IMessenger
    {
        public void Send<TMessage>(TMessage message, object sender = null)
            where TMessage : IMessage
        {
            // MessagingCenter.Send needs a non-null sender, so a fresh object is passed when the
            // caller gives none.
            if (sender == null)
            {
                sender = new object();
            }
            
            MessagingCenter.Send(sender, typeof(TMessage).FullName, message);
        }

        public void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback)
            where TMessage : IMessage
        {
            MessagingCenter.Subscribe(subscriber, typeof(TMessage).FullName, callback);
        }

        public void Unsubscribe<TMessage>(object subscriber)
            where TMessage : IMessage
        {
            MessagingCenter.Unsubscribe<object, TMessage>(subscriber, typeof(TMessage).FullName);
        }
    }
}
