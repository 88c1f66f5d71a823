/*
 * Raised by the HTTP client's request methods when the server answers 503 Service Unavailable.
 */
using System;

namespace LormeDor.Front.Plugins.Calteza.PosClient
{
    internal class CscServerUnavailableException : Exception
    {
        public CscServerUnavailableException(string message) : base(message)
        {
        }

        public CscServerUnavailableException()
        {

        }

    }
}
