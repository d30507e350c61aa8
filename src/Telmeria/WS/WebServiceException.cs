/*
 * An exception that carries a WebserviceStatus beside its message, with the status set once in the
 * constructor.
 */
using System;

namespace Telmeria.WS
{
    public class WebServiceException : Exception
    {
        public WebserviceStatus Status { get; }

        public WebServiceException(WebserviceStatus status, string message) : base(message)
        {
            Status = status;
        }
    }
}
