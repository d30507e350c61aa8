/*
 * Carries a user-facing message with a title and one of three severity levels.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class WarnEventArgs : EventArgs
    {
        public enum eWarnLevel { Info, Warning, Error }

        public eWarnLevel WarnLevel { get; }
        public string Title { get; }
        public string Message { get; }

        public WarnEventArgs(eWarnLevel level, string title, string message)
        {
            WarnLevel = level;
            Title = title;
            Message = message;
        }
    }
}
