/*
 * Event data for a server greeting: message, update link and whether it is critical, filled at
 * login from the server's greeting.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class GreetingEventArgs : EventArgs
    {
        public string Message { get; }
        public string UpdateLink { get; }
        public bool IsCritical { get; }

        public GreetingEventArgs(string message, string updateLink, bool isCritical)
        {
            Message = message;
            UpdateLink = updateLink;
            IsCritical = isCritical;
        }
    }
}
