/*
 * Eight display modes built from balance, card, city, menu, cross and back elements.
 */
namespace Taxi.Controls.Common
{
    public enum Mode
    {
        Balance,
        BalanceWithMenu,
        CardWithMenu,
        BalanceWithCardAndMenu,
        CityWithMenu,
        MenuOnly,
        MenuWithCross,
        Back
    }
}
