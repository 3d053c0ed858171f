/*
 * Signals an unavailable service; the constructor keeps the given text in a private field.
 */
using System;

namespace Taxi.Exceptions
{
    public class ServiceNotAvailableException : System.Exception
    {
        private readonly string _message;

        public ServiceNotAvailableException(string exceptionMessage)
        {
            _message = exceptionMessage;
        }
    }
}
