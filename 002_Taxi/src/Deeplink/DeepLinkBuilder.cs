namespace Taxi.Deeplink
{
    using System;

    /// <summary>
    /// Builds links in the custom "norvodex" URI scheme.
    /// </summary>
    public class DeepLinkBuilder
    {
        private const string Scheme = "norvodex";

        public string BuildDeliveryDeepLink(string restaurantId)
        {
            var type = DeepLinkType.Delivery.ToString().ToLowerInvariant();

            return $"{Scheme}://{type}?rshow={restaurantId}";
        }
    }
}
