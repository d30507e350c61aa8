/*
 * Event data for a login result; Model passes the server's message on failure and null on success.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class LoginEventArgs : EventArgs
    {
        public enum eLoginState { Success, Failed }

        public eLoginState Logged { get; }
        public string Message { get; }

        public LoginEventArgs(eLoginState logged, string message)
        {
            Logged = logged;
            Message = message;
        }
    }
}
