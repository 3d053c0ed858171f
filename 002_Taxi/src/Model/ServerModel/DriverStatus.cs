/*
 * Two driver progress states: going to the user, and having come to the user.
 */
namespace Taxi.Model.ServerModel
{
    public enum DriverStatus
    {
        DriverGoingToUser,
        DriverCameToUser
    }
}
