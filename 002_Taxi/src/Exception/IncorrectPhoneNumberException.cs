/*
 * Signals that a phone number was rejected; carries no extra data.
 */
using System;

namespace Taxi.Exceptions
{
    public class IncorrectPhoneNumberException : System.Exception
    {
        public IncorrectPhoneNumberException()
        {
        }
    }
}
