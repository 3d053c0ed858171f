/*
 * Lists the kinds of side-menu entries and the submenus the menu can open. Shared names such as
 * PREFERENCES are separate values in each enum.
 */
namespace Taxi.Presentation.Main.SettingsSideMenu
{
    public enum MenuItemType
    {
        /// <summary>
        /// First member, so default(MenuItemType) is UNKNOWN.
        /// </summary>
        UNKNOWN,

        MAIN,
        PREFERENCES,
        PRICE,
        ACCOUNT_AND_CARDS,
        ACCOUNT_AND_CARDS_WITHOUT_ANIMATION,
        HISTORY,
        FEEDBACK,
        REVIEW,
        FAMILY,
        BUSINESS,
        CASHBACK,
        BONUS,

        CAR_CLASS,
        RADIO,
        NOTIFICATIONS,
        LANGUAGE,

        TARIFFS,

        WEB_VIEW
    }

    public enum Submenus
    {
        SETTINGS,
        PREFERENCES,
        CAR_CLASS,
        RADIO,
        NOTIFICATIONS,
        LANGUAGE
    }
}
