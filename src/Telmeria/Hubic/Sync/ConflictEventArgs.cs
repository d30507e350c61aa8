/*
 * Event data for a naming conflict: which of the four kinds it is, and the item it carries as
 * First.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class ConflictEventArgs : EventArgs
    {
        public enum ConflictKind { MultipleFilenameCase, IllegalName, NameTooLong, UnsolvedName }

        public ConflictKind Kind { get; }
        public SyncItem First { get; }

        public ConflictEventArgs(ConflictKind kind, SyncItem first)
        {
            Kind = kind;
            First = first;
        }
    }
}
