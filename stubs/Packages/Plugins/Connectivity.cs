// Stand-in for the Xam.Plugin.Connectivity NuGet package (not served here): only the members the app calls; the network state is the device's TAXI_NETWORK setting.
using System;
using System.Threading;
using Plugin.Connectivity.Abstractions;

namespace Plugin.Connectivity.Abstractions
{
    public delegate void ConnectivityChangedEventHandler(object sender, ConnectivityChangedEventArgs e);

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }

    public interface IConnectivity
    {
        bool IsConnected { get; }

        event ConnectivityChangedEventHandler ConnectivityChanged;
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static IConnectivity Current { get; } = new DeviceConnectivity();

        private class DeviceConnectivity : IConnectivity
        {
            private readonly object _lock = new object();
            private ConnectivityChangedEventHandler _handlers;
            private Timer _timer;
            private SynchronizationContext _context;
            private bool _wasConnected;

            public bool IsConnected =>
                !string.Equals(Environment.GetEnvironmentVariable("TAXI_NETWORK")?.Trim(), "off", StringComparison.OrdinalIgnoreCase);

            // The setting is watched once a second, only while someone listens; changes are raised on the listener's thread.
            public event ConnectivityChangedEventHandler ConnectivityChanged
            {
                add
                {
                    lock (_lock)
                    {
                        _handlers += value;
                        if (_timer != null) return;
                        _context = SynchronizationContext.Current;
                        _wasConnected = IsConnected;
                        _timer = new Timer(Poll, null, 1000, 1000);
                    }
                }
                remove
                {
                    lock (_lock)
                    {
                        _handlers -= value;
                        if (_handlers != null) return;
                        _timer?.Dispose();
                        _timer = null;
                    }
                }
            }

            private void Poll(object state)
            {
                ConnectivityChangedEventHandler handlers;
                SynchronizationContext context;
                var connected = IsConnected;
                lock (_lock)
                {
                    if (_timer == null || connected == _wasConnected) return;
                    _wasConnected = connected;
                    handlers = _handlers;
                    context = _context;
                }

                var args = new ConnectivityChangedEventArgs { IsConnected = connected };
                if (context != null) context.Post(_ => handlers(this, args), null);
                else handlers(this, args);
            }
        }
    }
}
