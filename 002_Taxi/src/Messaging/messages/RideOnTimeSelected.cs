namespace Taxi.Messaging.messages
{
    /// <summary>
    /// Индикация на экранах о состоянии переменной RideOnTime
    /// </summary>
    public class RideOnTimeSelected : IMessage
    {
        /// <summary>
        /// Selected carries the current RideOnTime flag for screens to reflect.
        /// </summary>
        public RideOnTimeSelected(
            bool selected)
            =>
                Selected = selected;

        public bool Selected { get; }
    }
}
