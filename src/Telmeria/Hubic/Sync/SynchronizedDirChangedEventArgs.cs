/*
 * Carries the synchronized folder that a change event is about.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class SynchronizedDirChangedEventArgs : EventArgs
    {
        public SynchronizedDir Dir { get; }

        public SynchronizedDirChangedEventArgs(SynchronizedDir dir)
        {
            Dir = dir;
        }
    }
}
