/*
 * Four states a synchronization can be reported in, starting from UNKNOWN.
 */
namespace Telmeria.Hubic.IPC
{
    public enum SyncStatus { UNKNOWN, SYNCHRONIZED, UNSYNCHRONIZED, ERROR }
}
