/*
 * Turns an order deep link's query string into the data for a prefilled order: a client id, start
 * and finish positions, a car class and a promo code. Only the start coordinates are required. If
 * either start key is missing, IsValid becomes false. Every other parameter is optional and stays
 * null or default when absent.
 */
using System;
using Taxi.Model.ServerModel;
using Taxi.Utilities;

namespace Taxi.Model
{
    public class OrderDeepLink : DeepLink
    {
        public bool IsValid { get; } = true;

        private readonly AutoClass _carClass;

        public OrderDeepLink(Uri deepLinkUri)
        {
            var queryParams = deepLinkUri.ParseQueryString();
            if (queryParams.ContainsKey(Keys.ClientId))
            {
                Client = queryParams[Keys.ClientId];
            }

            if (queryParams.ContainsKey(Keys.StartLat) && queryParams.ContainsKey(Keys.StartLon))
            {
                Start = new AddressWithPositionModel(queryParams[Keys.StartLat], queryParams[Keys.StartLon]);
            }
            else
            {
                IsValid = false;
            }

            if (queryParams.ContainsKey(Keys.FinishLat) && queryParams.ContainsKey(Keys.FinishLon))
            {
                Finish = new AddressWithPositionModel(queryParams[Keys.FinishLat], queryParams[Keys.FinishLon]);
            }

            if (queryParams.ContainsKey(Keys.ProductId))
            {
                // Parsing ignores case, so product_id=comfort and product_id=Comfort both give
                // AutoClass.Comfort. An unrecognised name leaves carClass at the enum's default
                // value.
                Enum.TryParse<AutoClass>(queryParams[Keys.ProductId], true, out var carClass);
                _carClass = carClass;
            }

            if (queryParams.ContainsKey(Keys.PromoCode))
            {
                Promocode = queryParams[Keys.PromoCode];
            }
        }

        public AddressWithPositionModel Start { get; }
        public AddressWithPositionModel Finish { get; }

        /// <summary>
        /// Maps the parsed class to a code string. Standard and Minivan give "3", Comfort gives
        /// "5", and any other value falls back to "3". For example, product_id=minivan gives "3",
        /// and IsBusNeeded is then true.
        /// </summary>
        public string CarClass
        {
            get
            {
                switch (_carClass)
                {
                    case AutoClass.Standard:
                    case AutoClass.Minivan:
                        return "3";
                    case AutoClass.Comfort:
                        return "5";
                    // дефолт на случай чего 
                    default:
                        return "3";
                }
            }
        }

        public bool IsBusNeeded => _carClass == AutoClass.Minivan;

        public string Client { get; }

        public string Promocode { get; }

        /// <summary>
        /// Names of the query parameters that the constructor reads.
        /// </summary>
        private static class Keys
        {
            public const string StartLat = "start_latitude";
            public const string StartLon = "start_longitude";
            public const string FinishLat = "end_latitude";
            public const string FinishLon = "end_longitude";
            public const string ProductId = "product_id";
            public const string ClientId = "client_id";
            public const string PromoCode = "promocode";
        }
    }
}
