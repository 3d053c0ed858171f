/*
 * Forwards to the platform IPhoneNumberAcquirer, resolved through DependencyService on every call.
 */
namespace Taxi.DeviceFeature
{
    using Xamarin.Forms;

    public static class PCLPhoneNumberAcquirer
    {
        public static string AcquirePhoneNumber()
        {
            return DependencyService.Get<IPhoneNumberAcquirer>().AcquirePhoneNumber();
        }
    }
}
