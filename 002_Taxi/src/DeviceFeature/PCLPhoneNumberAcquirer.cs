namespace Taxi.DeviceFeature
{
    using Xamarin.Forms;

    /// <summary>
    /// Shared-code entry point that forwards to the platform IPhoneNumberAcquirer.
    /// </summary>
    public static class PCLPhoneNumberAcquirer
    {
        public static string AcquirePhoneNumber()
        {
            var phoneNumberAcquirer = DependencyService.Get<IPhoneNumberAcquirer>();
            return phoneNumberAcquirer.AcquirePhoneNumber();
        }
    }
}
