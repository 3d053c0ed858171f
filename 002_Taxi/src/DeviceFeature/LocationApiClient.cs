/*
 * Polls an IGeolocator on a background loop and passes each position to a callback, reporting null
 * once repeated exceptions mark GPS as failed. In each round where geolocation is enabled, it
 * retries a three-second position request until a position arrives, the request is cancelled or
 * too many failures occur. It then waits the given number of seconds. Cancelling the token source
 * stored by the latest subscription ends that loop. The failure count and failed flag are instance
 * fields shared by all loops.
 */
namespace Taxi.DeviceFeature
{
    using System;
    using System.Threading;
    using System.Threading.Tasks;
    using Plugin.Geolocator.Abstractions;

    public class LocationApiClient : ILocationApiClient
    {
        /// <summary>
        /// Compared before incrementing: counts 0 to 3 leave the flag clear, so the fifth exception
        /// counted since the last reset sets it.
        /// </summary>
        private const int GpsFailuresTreshold = 3;
        private readonly IGeolocator _geolocator;
        private CancellationTokenSource _cts;
        private int _gpsFailuresCount;
        private bool _isGpsFailed;

        public LocationApiClient(IGeolocator geolocator)
        {
            _geolocator = geolocator;
        }

        /// <summary>
        /// Each call creates a new token source and loop, which reads only its own token.
        /// UnsubscribeFromUpdates cancels only the latest one.
        /// </summary>
        public void SubscribeForUpdates(int notifyEachSeconds, Action<Position> positionUpdated)
        {
            var cts = _cts = new CancellationTokenSource();

            Task.Run(async () =>
            {
                while (!cts.Token.IsCancellationRequested)
                {
                    if (IsGeolocationEnabled())
                    {
                        // A failed state from an earlier round is cleared here, which is the only
                        // place the count returns to 0; successful fetches leave it unchanged.
                        if (_isGpsFailed)
                        {
                            Interlocked.Exchange(ref _gpsFailuresCount, 0);
                            _isGpsFailed = false;
                        }

                        while (!_isGpsFailed)
                        {
                            try
                            {
                                var location = await _geolocator
                                    .GetPositionAsync(TimeSpan.FromSeconds(3), cts.Token)
                                    .ConfigureAwait(false);

                                // A null position is not reported, and the request repeats at once
                                // without waiting.
                                if (location != null)
                                {
                                    positionUpdated?.Invoke(location);

                                    break;
                                }
                            }
                            catch (TaskCanceledException)
                            {
                                // A TaskCanceledException ends this round without counting a
                                // failure or reporting null.
                                break;
                            }
                            catch (Exception)
                            {
                                _isGpsFailed |= _gpsFailuresCount > GpsFailuresTreshold;
                                Interlocked.Increment(ref _gpsFailuresCount);
                            }
                        }

                        if (_isGpsFailed)
                        {
                            positionUpdated?.Invoke(null);
                        }
                    }

                    try
                    {
                        // Swallowing the cancellation lets the while condition see the cancelled
                        // token and exit.
                        await Task
                            .Delay(TimeSpan.FromSeconds(notifyEachSeconds), cts.Token)
                            .ConfigureAwait(false);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            });
        }

        public void UnsubscribeFromUpdates()
        {
            _cts?.Cancel();
        }

        public bool IsGeolocationEnabled()
        {
            try
            {
                // Any exception from the plugin is treated as geolocation being disabled.
                return _geolocator.IsGeolocationEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
