namespace Taxi.Messaging
{
    /// <summary>
    /// Marks the classes that IMessenger sends and subscribes to.
    /// </summary>
    public interface IMessage
    {
    }
}
