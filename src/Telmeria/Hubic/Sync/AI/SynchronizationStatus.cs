namespace Telmeria.Hubic.Sync.AI
{
    /// <summary>
    /// Counters of the running or last pass, read by the status window.
    /// </summary>
    public class SynchronizationStatus
    {
        public long TotalBytesToDownload;
        public long BytesDownloaded;
        public long TotalBytesToUpload;
        public long BytesUploaded;
        public int CompletedDownloads;
        public int TotalDownloads;
        public int CompletedUploads;
        public int TotalUploads;
        public int TotalMiscOperations;
        public int CompletedMiscOperations;
    }
}
