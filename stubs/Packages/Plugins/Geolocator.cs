// Stand-in for the Xam.Plugin.Geolocator NuGet package (not served here): only the members the app calls; the fix is the device's TAXI_GPS setting.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Accuracy { get; set; }

        public double Heading { get; set; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        bool IsListening { get; }

        bool IsGeolocationEnabled { get; }

        Task<Position> GetLastKnownLocationAsync();

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);

        Task<bool> StopListeningAsync();
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new DeviceGeolocator();

        private class DeviceGeolocator : IGeolocator
        {
            private readonly object _lock = new object();
            private Position _last;

            public double DesiredAccuracy { get; set; } = 100;

            // Nothing here starts continuous updates, so nothing is listening.
            public bool IsListening => false;

            public bool IsGeolocationEnabled => ReadFix() != null;

            public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(ReadFix());

            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                if (token?.IsCancellationRequested == true) return Task.FromCanceled<Position>(token.Value);

                var fix = ReadFix();
                if (fix == null) return Task.FromException<Position>(new InvalidOperationException("No location provider is enabled (TAXI_GPS is off)"));

                lock (_lock)
                {
                    // The heading is the bearing from the previous fix, kept while the phone stands still.
                    if (_last != null)
                    {
                        fix.Heading = _last.Latitude == fix.Latitude && _last.Longitude == fix.Longitude ? _last.Heading : Bearing(_last, fix);
                    }
                    _last = fix;
                }
                return Task.FromResult(new Position(fix.Latitude, fix.Longitude) { Accuracy = fix.Accuracy, Heading = fix.Heading });
            }

            public Task<bool> StopListeningAsync() => Task.FromResult(IsListening);

            private Position ReadFix()
            {
                var parts = (Environment.GetEnvironmentVariable("TAXI_GPS") ?? "").Split(',');
                if (parts.Length < 2 || parts.Length > 3) return null;

                var values = new double[parts.Length];
                for (var i = 0; i < parts.Length; i++)
                {
                    if (!double.TryParse(parts[i].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out values[i])) return null;
                }
                return new Position(values[0], values[1]) { Accuracy = parts.Length == 3 ? values[2] : DesiredAccuracy };
            }

            private static double Bearing(Position from, Position to)
            {
                double Rad(double degrees) => degrees * Math.PI / 180;
                var dLon = Rad(to.Longitude - from.Longitude);
                var y = Math.Sin(dLon) * Math.Cos(Rad(to.Latitude));
                var x = Math.Cos(Rad(from.Latitude)) * Math.Sin(Rad(to.Latitude)) - Math.Sin(Rad(from.Latitude)) * Math.Cos(Rad(to.Latitude)) * Math.Cos(dLon);
                return (Math.Atan2(y, x) * 180 / Math.PI + 360) % 360;
            }
        }
    }
}
