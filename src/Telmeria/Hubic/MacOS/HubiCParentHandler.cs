/*
 * Answers file-status, overlay-icon and publishing queries for paths by forwarding them to a
 * CommonIPC instance and translating its results. getFileStatus maps the IPC sync status onto
 * HubiCFileSyncStatus, and getOverlayPathForFile builds on that result to pick an icon from the
 * main bundle. Publishing and unpublishing run on new threads, so those calls return before the
 * IPC work finishes.
 */
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.ViewModel;
using MonoMac.Foundation;

namespace Telmeria.Hubic.MacOS
{
	public class HubiCParentHandler : HubiCParent.Iface
	{
        /// <summary>
        /// One CommonIPC instance serves every call made through this handler.
        /// </summary>
        CommonIPC IPCAPI = new CommonIPC();

        public HubiCParentHandler()
        {
        }

		public HubiCFileStatus getFileStatus (string absolutePath)
		{
            CommonIPC.ItemStatus status = IPCAPI.GetItemStatus(absolutePath);
            HubiCFileSyncStatus syncStatus = HubiCFileSyncStatus.UNKNOWN;
            // Any IPC status not listed, including unexpected values, becomes UNKNOWN.
            switch (status.Status)
            {
                case IPC.SyncStatus.UNSYNCHRONIZED:
                    syncStatus = HubiCFileSyncStatus.UNSYNCHRONIZED;
                    break;
                case IPC.SyncStatus.SYNCHRONIZED:
                    syncStatus = HubiCFileSyncStatus.SYNCHRONIZED;
                    break;
                case IPC.SyncStatus.ERROR:
                    syncStatus = HubiCFileSyncStatus.ERROR;
                    break;
                default:
                    syncStatus = HubiCFileSyncStatus.UNKNOWN;
                    break;
            }

            return new HubiCFileStatus()
            {
                CanBePublished = status.CanBePublished,
                IsPublished = status.IsPublished,
                SyncStatus = syncStatus
            };

		}
		
		public string getPublicationUrl (string absolutePath)
		{
            return IPCAPI.GetPublishUrl(absolutePath);
		}

		public void publish (string absolutePath)
		{
            // Runs on a new thread so the caller is not held while the request runs, and no
            // outcome is reported back.
            NSThread.Start (() => {
                IPCAPI.Publish(absolutePath);
            });
        }

        public void unpublish(string absolutePath)
        {
            NSThread.Start(() => {
                IPCAPI.Unpublish(absolutePath);
            });
        }
		
		public string getOverlayPathForFile (string absolutePath)
		{
            string imagePath = "";

            HubiCFileStatus status = this.getFileStatus(absolutePath);
            // Only UNSYNCHRONIZED and SYNCHRONIZED get an icon, while ERROR and UNKNOWN fall to
            // the default and return an empty string. For example, a synchronized file that is
            // published gets finder_published, and an unpublished one gets finder_sync.
            switch (status.SyncStatus)
            {
                case HubiCFileSyncStatus.UNSYNCHRONIZED:
                    imagePath = NSBundle.MainBundle.PathForResource("finder_unsync", "ico");
                    break;
                case HubiCFileSyncStatus.SYNCHRONIZED:
                    if (status.IsPublished)
                    {
                        imagePath = NSBundle.MainBundle.PathForResource("finder_published", "ico");
                    }
                    else
                    {
                        imagePath = NSBundle.MainBundle.PathForResource("finder_sync", "ico");
                    }
                    break;
                default:
                    imagePath = "";
                    break;
            }

            return imagePath;
		}
		
		public string getSynchronizedFolder ()
		{
            try
            {
                // The sync folder is looked up by the name "default"; when the path controller
                // reports it missing, the exception is swallowed and an empty string is returned.
                return Model.Instance.PathController.GetSynchronizedDirByName("default").LocalPath;
            }
            catch (RootPathController.SynchronizationDirNotFoundException) { }
			return "";
		}
		
		public string getCustomImageForSynchronizedFolder ()
		{
			return NSBundle.MainBundle.PathForResource("folder", "icns");
		}
    }
}
