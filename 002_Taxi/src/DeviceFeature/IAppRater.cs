/*
 * A platform hook that asks the user to rate the app.
 */
namespace Taxi.DeviceFeature
{
    public interface IAppRater
    {
        void PromptForRating();
    }
}
