/*
 * Runs the sync status window, which has four sections: indexing, download, upload and
 * miscellaneous. Each section shows either an inactive label or its details and progress bar. The
 * controller subscribes to the model's state changes in WindowDidLoad and marshals them to the
 * main thread. When connected, idle or syncing, a one-second repeating timer redraws the figures
 * from the API proxy's synchronization status. When not connected, connecting or paused, the timer
 * stops and every section shows as inactive. Dispose stops the timer and removes the subscription.
 */
using System;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Telmeria.Hubic.Sync.AI;
using Telmeria.Hubic.Sync;
using Telmeria.Hubic.Sync.Miscellaneous;

namespace Telmeria.Hubic.MacOS
{
    [Register("StatusWindowController")]
    public class StatusWindowController : NSWindowController
    {
        /// <summary>
        /// Non-null only while the periodic refresh runs; StartRefreshing and StopRefreshing use it
        /// as their flag.
        /// </summary>
        private NSTimer RefreshTimer = null;
        #region Constructors

        // Called when created from unmanaged code
        public StatusWindowController(IntPtr handle) : base(handle)
        {
            Initialize();
        }
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public StatusWindowController(NSCoder coder) : base(coder)
        {
            Initialize();
        }
        // Call to load from the XIB/NIB file
        public StatusWindowController() : base("StatusWindow")
        {
            // Passes the nib name "StatusWindow" to the base class, which loads that nib.
            Initialize();
        }
        #endregion

        #region Outlets

        /// <summary>
        /// In each section, the Inactive label and the Details label, plus its Level bar, are
        /// toggled so that only one group is visible.
        /// </summary>
        [Outlet]
        private NSTextField indexingLabel { get; set; }

        [Outlet]
        private NSTextField indexingInactiveLabel { get; set; }

        [Outlet]
        private NSTextField indexingDetailsLabel { get; set; }

        [Outlet]
        private NSTextField uploadLabel { get; set; }

        [Outlet]
        private NSTextField uploadInactiveLabel { get; set; }

        /// <summary>
        /// Its range is fixed at 0 to 100000 on every refresh, so the bar shows a fine-grained byte
        /// ratio.
        /// </summary>
        [Outlet]
        private NSProgressIndicator uploadLevel { get; set; }

        [Outlet]
        private NSTextField uploadDetailsLabel { get; set; }

        [Outlet]
        private NSTextField downloadLabel { get; set; }

        [Outlet]
        private NSTextField downloadInactiveLabel { get; set; }

        [Outlet]
        private NSProgressIndicator downloadLevel { get; set; }

        [Outlet]
        private NSTextField downloadDetailsLabel { get; set; }

        [Outlet]
        private NSTextField miscLabel { get; set; }

        [Outlet]
        private NSTextField miscInactiveLabel { get; set; }

        /// <summary>
        /// Unlike the byte bars, this bar's maximum is the raw operation count.
        /// </summary>
        [Outlet]
        private NSProgressIndicator miscLevel { get; set; }

        [Outlet]
        private NSTextField miscDetailsLabel { get; set; }

        #endregion

        //strongly typed window accessor
        public new StatusWindow Window
        {
            get
            {
                // Hard cast of the base window; a null window stays null, and a window of any
                // other type throws.
                return (StatusWindow)base.Window;
            }
        }

        #region Inner Methods
        /// <summary>
        /// Disposes each outlet and clears it; the null checks make a second call do nothing.
        /// </summary>
        private void ReleaseDesignerOutlets ()
        {
            if (indexingLabel != null) {
                indexingLabel.Dispose ();
                indexingLabel = null;
            }

            if (indexingInactiveLabel != null) {
                indexingInactiveLabel.Dispose ();
                indexingInactiveLabel = null;
            }

            if (indexingDetailsLabel != null) {
                indexingDetailsLabel.Dispose ();
                indexingDetailsLabel = null;
            }

            if (uploadLabel != null) {
                uploadLabel.Dispose ();
                uploadLabel = null;
            }

            if (uploadInactiveLabel != null) {
                uploadInactiveLabel.Dispose ();
                uploadInactiveLabel = null;
            }

            if (uploadLevel != null) {
                uploadLevel.Dispose ();
                uploadLevel = null;
            }

            if (uploadDetailsLabel != null) {
                uploadDetailsLabel.Dispose ();
                uploadDetailsLabel = null;
            }

            if (downloadLabel != null) {
                downloadLabel.Dispose ();
                downloadLabel = null;
            }

            if (downloadInactiveLabel != null) {
                downloadInactiveLabel.Dispose ();
                downloadInactiveLabel = null;
            }

            if (downloadLevel != null) {
                downloadLevel.Dispose ();
                downloadLevel = null;
            }

            if (downloadDetailsLabel != null) {
                downloadDetailsLabel.Dispose ();
                downloadDetailsLabel = null;
            }

            if (miscLabel != null) {
                miscLabel.Dispose ();
                miscLabel = null;
            }

            if (miscInactiveLabel != null) {
                miscInactiveLabel.Dispose ();
                miscInactiveLabel = null;
            }

            if (miscLevel != null) {
                miscLevel.Dispose ();
                miscLevel = null;
            }

            if (miscDetailsLabel != null) {
                miscDetailsLabel.Dispose ();
                miscDetailsLabel = null;
            }
        }

        // Shared initialization code
        void Initialize()
        {}

        #endregion

        /// <summary>
        /// Order matters: the subscription is made before ResetView, so a state change that arrives
        /// after the first draw is not missed.
        /// </summary>
        public override void WindowDidLoad ()
        {
            base.WindowDidLoad ();

            // title
            Window.SetValueForKey((NSString)Translations.WINDOW_STATUS_TITLE, new NSString("Title"));
            // state change subscription
            Model.Instance.StateManager.StateChangedEvent += StateManager_StateChangedEvent;

            // default values
            ResetView();

            // current state
            indexingLabel.SetValueForKey((NSString)Translations.INDEXING, new NSString("StringValue"));
            // The indexing details text is fixed; only its visibility changes later.
            indexingDetailsLabel.SetValueForKey((NSString)Translations.BALLOON_INDEXING, new NSString("StringValue"));

            downloadLabel.SetValueForKey((NSString)Translations.DOWNLOAD, new NSString("StringValue"));
            uploadLabel.SetValueForKey((NSString)Translations.UPLOAD, new NSString("StringValue"));
            miscLabel.SetValueForKey((NSString)Translations.MISCELLANEOUS, new NSString("StringValue"));
            // The inactive labels are emptied, so a section with no activity shows blank text.
            indexingInactiveLabel.SetValueForKey((NSString)string.Empty, new NSString("StringValue"));
            downloadInactiveLabel.SetValueForKey((NSString)string.Empty, new NSString("StringValue"));
            uploadInactiveLabel.SetValueForKey((NSString)string.Empty, new NSString("StringValue"));
            miscInactiveLabel.SetValueForKey((NSString)string.Empty, new NSString("StringValue"));
        }

        /// <summary>
        /// Stops the timer and unsubscribes before the base disposes; without this, the model
        /// singleton would keep calling into this controller after its views are gone.
        /// </summary>
        protected override void Dispose (bool disposing)
        {
            StopRefreshing();
            Model.Instance.StateManager.StateChangedEvent -= StateManager_StateChangedEvent;
            base.Dispose (disposing);
        }

        #region Events

        /// <summary>
        /// Skips all work when Window is null; otherwise it applies the current state and then
        /// redraws the figures once.
        /// </summary>
        public void ResetView()
        {
            // only reset data if window is loaded
            if (Window != null)
            {
                // default values
                RefreshComponents(Model.Instance.StateManager.CurrentState);
                // Runs even when RefreshComponents has just refreshed for Idle or
                // SynchronizationInProgress, so the figures are drawn twice in that case.
                RefreshStatus();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Reads one status snapshot and redraws every section from it.
        /// </summary>
        private void RefreshStatus() {
            // refreshing status !
            SynchronizationStatus status = null;
            // A NullReferenceException from the proxy call is swallowed, and a null result is
            // treated the same way.
            try {
                status = Model.Instance.ApiProxy.GetSynchronizationStatus();
            } catch (NullReferenceException) {}
            if (status == null) {
                // A default-constructed status stands in, so the code below always has an object
                // to read.
                status = new SynchronizationStatus();
            }
            // The progress bar scale: 25 MB done out of 100 MB gives 0.25 × 100000 = 25000.
            int progressBarHighReference = 100000;

            // downloads
            string totalDownloadBytes = Measure.GetHumanFriendlyValue(status.TotalBytesToDownload);
            string downloadedBytes = Measure.GetHumanFriendlyValue(status.BytesDownloaded);
            // The format receives done bytes, total bytes, completed count and total count, in
            // that order.
            downloadDetailsLabel.SetValueForKey((NSString)(string.Format(Translations.DOWNLOAD_PROGRESS, downloadedBytes, totalDownloadBytes, status.CompletedDownloads, status.TotalDownloads)), new NSString("StringValue"));
            downloadLevel.MinValue = 0;
            downloadLevel.MaxValue = progressBarHighReference;
            // A zero total yields 0 instead of a division by zero; the cast to double keeps the
            // ratio fractional.
            downloadLevel.DoubleValue = (status.TotalBytesToDownload == 0) ? 0 : (double)status.BytesDownloaded / status.TotalBytesToDownload * progressBarHighReference;

            // uploads
            string totalUploadBytes = Measure.GetHumanFriendlyValue(status.TotalBytesToUpload);
            string uploadedBytes = Measure.GetHumanFriendlyValue(status.BytesUploaded);
            uploadDetailsLabel.SetValueForKey((NSString)(string.Format(Translations.UPLOAD_PROGRESS, uploadedBytes, totalUploadBytes, status.CompletedUploads, status.TotalUploads)), new NSString("StringValue"));
            uploadLevel.MinValue = 0;
            uploadLevel.MaxValue = progressBarHighReference;
            // Same scaling and zero guard as downloads, applied to the upload byte counts.
            uploadLevel.DoubleValue = (status.TotalBytesToUpload == 0) ? 0 : (double)status.BytesUploaded / status.TotalBytesToUpload * progressBarHighReference;

            // miscellaneous
            int totalMiscellaneousUnits = status.TotalMiscOperations;
            int completedMiscellaneousUnits = status.CompletedMiscOperations;
            // The format receives completed then total operations.
            miscDetailsLabel.SetValueForKey((NSString)(string.Format(Translations.MISCELLANEOUS_PROGRESS, completedMiscellaneousUnits, totalMiscellaneousUnits)), new NSString("StringValue"));
            miscLevel.MinValue = 0.0f;
            // With zero total operations, the minimum and maximum are both 0.
            miscLevel.MaxValue = totalMiscellaneousUnits;
            miscLevel.DoubleValue = completedMiscellaneousUnits;

            // subsystem status
            RefreshIndexingComponent(Model.Instance.StateManager.IsIndexing);
            // The download and upload sections are active when the transfer count is above zero; a
            // positive byte total alone does not make them active.
            RefreshDownloadComponent(status.TotalDownloads > 0);
            RefreshUploadComponent(status.TotalUploads > 0);
            RefreshMiscComponent(totalMiscellaneousUnits > 0);
        }

        /// <summary>
        /// Maps a connection state to the timer and visibility. Any state not listed in the switch
        /// leaves the view unchanged.
        /// </summary>
        private void RefreshComponents(StateManager.State state)
        {
            switch (state)
            {
                case StateManager.State.NotConnected:
                case StateManager.State.ConnectionInProgress:
                case StateManager.State.Paused:
                    // The timer stops first, so a pending tick can't make the sections visible
                    // again after they are hidden here.
                    StopRefreshing();
                    RefreshIndexingComponent(false);
                    RefreshDownloadComponent(false);
                    RefreshUploadComponent(false);
                    RefreshMiscComponent(false);
                    break;

                case StateManager.State.Idle:
                case StateManager.State.SynchronizationInProgress:
                    // Starting is a no-op when a timer already exists, so repeated Idle or
                    // SynchronizationInProgress events never stack timers.
                    StartRefreshing();
                    RefreshStatus();
                    break;
            }
        }

        private void RefreshIndexingComponent(bool active)
        {
            // Exactly one of the two labels is visible: inactive when false, details when true.
            indexingInactiveLabel.Hidden = active;
            indexingDetailsLabel.Hidden = active == false;
        }

        private void RefreshDownloadComponent(bool active)
        {
            // The bar follows the details label, so it is only shown while downloads are active.
            downloadInactiveLabel.Hidden = active;
            downloadDetailsLabel.Hidden = active == false;
            downloadLevel.Hidden = active == false;
        }

        private void RefreshUploadComponent(bool active)
        {
            uploadInactiveLabel.Hidden = active;
            uploadDetailsLabel.Hidden = active == false;
            uploadLevel.Hidden = active == false;
        }

        private void RefreshMiscComponent(bool active)
        {
            miscInactiveLabel.Hidden = active;
            miscDetailsLabel.Hidden = active == false;
            miscLevel.Hidden = active == false;
        }

        /// <summary>
        /// The timer is created on the main thread, so its ticks and RefreshStatus run where AppKit
        /// views may be changed.
        /// </summary>
        private void StartRefreshing()
        {
            if (RefreshTimer == null)
            {
                InvokeOnMainThread(() =>
                    {
                        // 1000 ms makes one refresh per second; the timer repeats until
                        // StopRefreshing invalidates it.
                        RefreshTimer = NSTimer.CreateRepeatingScheduledTimer(new TimeSpan(0, 0, 0, 0, 1000), () => RefreshStatus());
                    }
                );
            }
        }

        private void StopRefreshing()
        {
            if (RefreshTimer != null)
            {
                // Invalidate stops further ticks; clearing the field lets a later StartRefreshing
                // create a new timer.
                RefreshTimer.Invalidate();
                RefreshTimer = null;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// The event can be raised on any thread, so the view update is posted to the main thread
        /// with the new state.
        /// </summary>
        private void StateManager_StateChangedEvent(object sender, StateChangedEventArgs e)
        {
            InvokeOnMainThread(() => RefreshComponents(e.NewState));
        }
        #endregion
    }
}
