/*
 * Takes the third path segment of a link URI as the restaurant identifier and is valid only when
 * one is found; for path /r/pizza/ that is "pizza".
 */
namespace Taxi.Model
{
    using System;
    using JetBrains.Annotations;

    public class RestaurantUniversalLink : DeepLink
    {
        public RestaurantUniversalLink([NotNull] Uri universalLinkUri)
        {
            if (universalLinkUri.Segments.Length > 2)
            {
                RestaurantUrl = universalLinkUri.Segments[2].Replace("/", "").Trim();
            }

            IsValid = !string.IsNullOrEmpty(RestaurantUrl);
        }

        public string RestaurantUrl { get; }

        public bool IsValid { get; }
    }
}
