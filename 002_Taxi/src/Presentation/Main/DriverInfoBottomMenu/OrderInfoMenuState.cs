/*
 * Order info menu states, from searching for a driver through three review variants.
 */
namespace Taxi.Presentation.Main.DriverInfoBottomMenu
{
    public enum OrderInfoMenuState
    {
        SearchingForDriver,
        DriverFound,
        ClientInCar,
        Review,
        ReviewTopRated,
        ReviewWithFeedback
    }
}
