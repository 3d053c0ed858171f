/*
 * An exception with no message or data, built through the parameterless base constructor.
 */
using System;

namespace Taxi
{
    public class CityNotSetException : Exception
    {
        public CityNotSetException() : base()
        {
        }
    }
}
