/*
 * Categories of incoming deep links, with Unknown as the default value 0.
 */
namespace Taxi.Deeplink
{
    public enum DeepLinkType
    {
        Unknown,
        Order,
        Promocode,
        Delivery
    }
}
