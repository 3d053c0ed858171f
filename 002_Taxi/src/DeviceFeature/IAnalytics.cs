namespace Taxi.DeviceFeature
{
    /// <summary>
    /// Analytics surface used by shared code. Event identifiers are plain strings, so nothing
    /// checks them at compile time.
    /// </summary>
    public interface IAnalytics
    {
        /// <summary>
        /// Sends the event of view item to analytics service.
        /// </summary>
        /// <param name="eventType">Event type.</param>
        /// <param name="id">Data which representing view item.</param>
        void LogViewItemEvent(string eventType, string id);

        /// <summary>
        /// Track the specified analytics event.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        void TrackEvent(string eventName);

        /// <summary>
        /// Track the specified analytics event.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name = "revenue"> revenue after tracing the event in uah(if revenue exist)</param>
        /// <param name="currency">Revenue currency (if currency different from UAH)</param>
        void TrackEventWithRevenue(string eventName, string revenue, string currency = "UAH");
    }
}
