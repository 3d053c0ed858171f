using System;

namespace Taxi.Exception
{
    /// <summary>
    /// Carries no message; the type alone identifies the failure.
    /// </summary>
    public class AddressNotFoundException : System.Exception
    {
        public AddressNotFoundException()
        {
        }
    }
}
