/// <summary>
/// A file's sync state, with UNKNOWN as zero, the default value.
/// </summary>
public enum HubiCFileSyncStatus
{
    UNKNOWN = 0,
    SYNCHRONIZED = 1,
    UNSYNCHRONIZED = 2,
    ERROR = 3
}
