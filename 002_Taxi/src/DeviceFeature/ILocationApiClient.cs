/*
 * A location contract that checks whether geolocation is on, subscribes with an interval in
 * seconds and a Position callback, and unsubscribes.
 */
using Plugin.Geolocator.Abstractions;
using System;

namespace Taxi.DeviceFeature
{
    public interface ILocationApiClient
    {
        bool IsGeolocationEnabled();
        void SubscribeForUpdates(int notifyEachSeconds, Action<Position> positionUpdated);
        void UnsubscribeFromUpdates();
    }
}
