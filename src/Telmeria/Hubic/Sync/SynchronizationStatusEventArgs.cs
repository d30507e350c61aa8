/*
 * Describes one synchronizer status. Target names the item concerned, and BytesNeeded is set by
 * the synchronizer only with DiskSpaceFailed, to the total download size.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class SynchronizationStatusEventArgs : EventArgs
    {
        public enum eStatus { Started, UpdateProgression, Finished, Stopped, Unstarted, DiskSpaceFailed, QuotaExceeded }

        public eStatus Status { get; }
        public SyncItem Target { get; }
        public long BytesNeeded { get; }

        public SynchronizationStatusEventArgs(eStatus status, SyncItem target = null, long bytesNeeded = 0)
        {
            Status = status;
            Target = target;
            BytesNeeded = bytesNeeded;
        }
    }
}
