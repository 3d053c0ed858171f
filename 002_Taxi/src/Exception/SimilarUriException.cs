/*
 * Signals that a URI matched another one too closely; carries no data.
 */
using System;

namespace Taxi.Exceptions
{
    public class SimilarUriException : System.Exception
    {
        public SimilarUriException()
        {
        }
    }
}
