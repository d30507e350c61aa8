/*
 * Runs a sheet that lists the top-level folders of the default synchronized directory as
 * checkboxes. open builds a SelectiveSyncViewModel and begins the sheet; when the model reports
 * HasFinishedListing, the folder list is rebuilt and the table is reloaded on the main thread. The
 * controller is the table's data source, and each row's switch cell calls updateFolder, which
 * flips that folder. close saves only when the model reports changes, then ends and hides the
 * sheet.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Telmeria.Hubic.Sync.ViewModel.SelectiveSync;
using Telmeria.Hubic.Sync;
using System.Linq;


namespace Telmeria.Hubic.MacOS
{
    [Register("SyncFolderListWindowController")]
    public class SyncFolderListWindowController : NSWindowController
    {

        [Outlet]
        private NSTextField titleLabel { get; set; }

        [Outlet]
        private NSBrowser browser { get; set; }

        [Outlet]
        private NSTableView tableBrowser { get; set; }

        [Outlet]
        private NSButton closeButton { get; set; }
        /// <summary>
        /// Set by open; the data-source methods and actions dereference it, so they must not run
        /// before open.
        /// </summary>
        private SelectiveSyncViewModel folderList;
        /// <summary>
        /// Lazy LINQ query over the root's children sorted by Path; each Count or ElementAt re-runs
        /// the sort, so row indexes follow the current children.
        /// </summary>
        private IOrderedEnumerable<FolderViewModel> folders;

        // Called when created from unmanaged code
        public SyncFolderListWindowController(IntPtr handle) : base(handle) {
            Initialize ();
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public SyncFolderListWindowController(NSCoder coder) : base(coder) {
            Initialize ();
        }

        // Call to load from the XIB/NIB file
        public SyncFolderListWindowController() : base ("SyncFolderListWindow") {
            Initialize ();
        }

        // Shared initialization code
        void Initialize () {
        }

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            this.titleLabel.SetValueForKey((NSString)Translations.SELECTIVE_SYNC_DESCR, new NSString("StringValue"));

            this.closeButton.SetValueForKey((NSString)Translations.BTN_CLOSE, new NSString("Title"));

        }

        public void open(NSWindow parentWindow, string synchronizedFolderPath = null)
        {
            this.folderList = new SelectiveSyncViewModel(Sync.Model.Instance.PathController.GetSynchronizedDirByName("default"), synchronizedFolderPath);
            // folders is rebuilt before the reload is scheduled, so the row count and cells come
            // from the finished listing; only the reload goes to the main thread, where AppKit
            // views are updated.
            this.folderList.PropertyChanged += (theSender, e) => {
                if (e.PropertyName == "HasFinishedListing") {
                    this.initializeFolders();
                    if (this.tableBrowser != null) {
                        this.InvokeOnMainThread(delegate {
                            this.tableBrowser.ReloadData ();
                        });
                    }
                }
            };
            
            // The listing may still be running when the sheet appears; until it finishes, the
            // table shows no rows.
            NSApplication.SharedApplication.BeginSheet (this.Window, parentWindow);
        }

        private void initializeFolders()
        {
            // Only the children of the first tree entry become rows, ordered by Path.
            this.folders = this.folderList.SynchronizationTree[0].Children.OrderBy(folder => folder.Path);
        }


        #region Actions

        [Action("close:")]
        void close (NSButton sender)
        {
            // Saving, calling QueueEverything with 5000 and posting the distributed notification
            // with the bundle identifier all happen only when the selection changed.
            if (this.folderList.HasChanged) {
                this.folderList.Save();
                Model.Instance.ApiProxy.QueueEverything(5000);
                NSDistributedNotificationCenter.DefaultCenter.PostNotificationName("synchronizedFolderListChangedNotification", NSBundle.MainBundle.BundleIdentifier);
            }
          
            // EndSheet ends the sheet session, and OrderOut then removes the window from the
            // screen.
            NSApplication.SharedApplication.EndSheet (this.Window);
            this.Window.OrderOut (sender);

        }

        [Action ("updateFolder:")]
        void updateFolder (NSObject sender)
        {
            // The sender is the table, so ClickedRow indexes into the same sorted order that
            // GetRowCount and WillDisplayCell use.
            int row = ((NSTableView)sender).ClickedRow;

            FolderViewModel f = folders.ElementAt (row);

            // A folder neither ticked nor unticked (null) is ticked by the click.
            f.Activated = !(f.Activated ?? false);

            // Saving is left to close, which checks HasChanged.
            this.folderList.Apply ();
        }

        #endregion


        #region NSTableView data source

        [Export ("numberOfRowsInTableView:")]
        public int GetRowCount (NSTableView tableView)
        {
            // Keep selective window empty until the first load is finished
            if (!folderList.HasFinishedListing || folderList.SynchronizationTree.Count() == 0) {
                // Zero rows until the listing is done and the tree is non-empty, which also keeps
                // folders from being read before initializeFolders sets it.
                return 0;
            }
            return folders.Count (); //record count
        }

        [Export ("tableView:willDisplayCell:forTableColumn:row:")]
        public void WillDisplayCell (NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row)
        {
            try {
                // A null Activated makes Value throw, and an out-of-range row makes ElementAt
                // throw; either is swallowed, so the cell's state is left unset.
                FolderViewModel item = folders.ElementAt (row);
                NSButtonCell bCell = (NSButtonCell)cell;
                bCell.Title = item.Path;
                bCell.State = item.Activated.Value ? NSCellStateValue.On : NSCellStateValue.Off;
            } catch (Exception) {
            }
        }

        [Export ("tableView:dataCellForTableColumn:row:")]
        public NSCell GetDataCell (NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            // A new switch cell per call, with no mixed state, targets this controller so each
            // click invokes updateFolder.
            NSButtonCell c = new NSButtonCell ();
            c.SetButtonType (NSButtonType.Switch);
            c.AllowsMixedState = false;
            c.Target = this;
            c.Action = new MonoMac.ObjCRuntime.Selector ("updateFolder:");
            return c;
        }

        #endregion

        /// <summary>
        /// Hides the base Window with a typed property; the cast throws if the loaded window is of
        /// another class.
        /// </summary>
        new public SyncFolderListWindow Window {
            get { return (SyncFolderListWindow)base.Window; }
        }

        /// <summary>
        /// Disposes each outlet that is set and clears its reference, so a second call does
        /// nothing.
        /// </summary>
        void ReleaseDesignerOutlets ()
        {
            if (this.titleLabel != null) {
                this.titleLabel.Dispose ();
                this.titleLabel = null;
            }

            if (this.browser != null) {
                this.browser.Dispose ();
                this.browser = null;
            }

            if (this.tableBrowser != null) {
                this.tableBrowser.Dispose ();
                this.tableBrowser = null;
            }

            if (this.closeButton != null) {
                this.closeButton.Dispose ();
                this.closeButton = null;
            }
        }
    }
}
