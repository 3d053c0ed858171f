/*
 * Returns the app version string from the platform's IVersion implementation, resolved through
 * DependencyService.
 */
using Taxi.Diagnostics;
using Xamarin.Forms;

namespace Taxi
{
    public static class ApplicationVersion
    {
        public static string Current
        {
            get
            {
                return DependencyService.Get<IVersion>().GetVersion();
            }
        }
    }
}
