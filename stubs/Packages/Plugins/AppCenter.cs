// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes NuGet packages (not served here): only the members the app calls; reports are lines on standard error.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services) =>
            Console.Error.WriteLine("[appcenter] start " + string.Join(", ", services.Select(service => service.Name)));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            var details = properties == null ? "" : string.Concat(properties.Select(property => $" {property.Key}={property.Value}"));
            Console.Error.WriteLine($"[appcenter] error {exception?.GetType().FullName}: {exception?.Message}{details}".Replace('\n', ' ').Replace('\r', ' '));
        }
    }
}
