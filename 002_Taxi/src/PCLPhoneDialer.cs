/*
 * Passes a phone number to the platform's IPhoneDialer implementation, resolved through
 * DependencyService.
 */
using Xamarin.Forms;

namespace Taxi
{
    public static class PCLPhoneDialer
    {
        public static void DialNumber(string number)
        {
            DependencyService.Get<IPhoneDialer>().DialNumber(number);
        }
    }
}
