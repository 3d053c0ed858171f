/*
 * Option enums that NavigationHeader reads to set button visibility, close-button layout and
 * colors, plus a three-value Section enum.
 */
namespace Taxi.Controls
{
    public enum BackButtonStyle
    {
        Close,
        Back,
        CloseAndBack
    }

    public enum CloseButtonStyle
    {
        Clear,
        Taxi
    }

    public enum NavigationHeaderTheme
    {
        Light,
        Dark
    }

    public enum Section
    {
        A,
        B,
        C,
    }
}
