/*
 * Reads a promo code from the "value" query parameter of a promocode deep link. When the key is
 * absent, Promocode stays null.
 */
using System;
using Taxi.Utilities;

namespace Taxi.Model
{
    public class PromocodeDeepLink : DeepLink
    {
        public const string PromoCodeKey = "value";
        public bool IsValid { get; } = true;

        public PromocodeDeepLink(Uri deepLinkUri)
        {
            var queryParams = deepLinkUri.ParseQueryString();
            if (queryParams.ContainsKey(PromoCodeKey))
            {
                Promocode = queryParams[PromoCodeKey];
                IsValid = true;
            }
        }

        public string Promocode { get; }
    }
}
