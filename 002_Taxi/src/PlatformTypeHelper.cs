/*
 * Returns the platform type string from the IPlatformType implementation, resolved through
 * DependencyService.
 */
using Xamarin.Forms;

namespace Taxi
{
    public static class PlatformTypeHelper
    {
        public static string GetPlatformUriPart()
        {
            return DependencyService.Get<IPlatformType>().GetPlatformType();
        }
    }
}
