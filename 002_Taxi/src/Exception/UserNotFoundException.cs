/*
 * Signals that a user was not found; the class is internal to its assembly.
 */
using System;

namespace Taxi.Exceptions
{
    class UserNotFoundException : System.Exception
    {
        public UserNotFoundException()
        {
        }
    }
}
