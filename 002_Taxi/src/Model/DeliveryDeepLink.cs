/*
 * Reads the restaurant id from a delivery deep link's query string. The link counts as valid only
 * when that id is present and non-empty.
 */
using System;
using Taxi.Utilities;

namespace Taxi.Model
{
    public class DeliveryDeepLink : DeepLink
    {
        public const string RestaurantIdKey = "rshow";

        public DeliveryDeepLink(Uri deepLinkUri)
        {
            var queryParams = deepLinkUri.ParseQueryString();
            if (queryParams.ContainsKey(RestaurantIdKey))
            {
                RestaurantId = queryParams[RestaurantIdKey];
                IsValid = !string.IsNullOrEmpty(RestaurantId);
            }
            else
            {
                // Without the rshow key, RestaurantId stays null.
                IsValid = false;
            }
        }

        public string RestaurantId { get; }

        public bool IsValid { get; }

    }
}
