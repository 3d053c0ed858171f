/*
 * Declares an enum of ride event names and a set of constant Adjust event tokens, one for each
 * content view and one for purchase tracking.
 */
namespace Taxi.DeviceFeature
{
    public enum AnalyticsTaxiEvent
    {
        RIDE_REQUESTED,
        RIDE_CANCELED,
        RIDE_ON_TIME_REQUESTED
    }
    
    public static class AdjustAnalyticsEvent
    {
        public const string TaxiContentView = "32aara";
        public const string DeliveryContentView = "470dgf";
        public const string CargoTaxiContentView = "pc2joq";
        public const string TaxiPurchase = "pxkdhs";
    }
}
