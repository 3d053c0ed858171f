/*
 * Declares UserStatus, where NotSet is -1 so that NoOrder starts at 0, and the obsolete AutoClass
 * enum in the Taxi namespace.
 */
using Newtonsoft.Json;
using System;

namespace Taxi.Model
{
    public enum UserStatus
    {
        NotSet = -1,
        NoOrder,
        Search,
        DriverFound,
        ClientInCar,
        OrderRequiresFeedback,
        MessageForClient,
        NeedShowDeliveryPage
    }
}

namespace Taxi
{
    [Obsolete("Car class is BE driven now.")]
    public enum AutoClass
    {
        Standard,
        Comfort,
        Minivan
    }
}
