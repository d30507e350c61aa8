/*
 * Lists the remote top-level folders on a background thread as children of one root node, ticked
 * unless excluded. When listing ends, even by failure, the root is added and HasFinishedListing is
 * raised. Apply turns the ticks into the pending exclusions, HasChanged compares them with the
 * folder's settings, and Save writes them back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Telmeria.Hubic.Sync.MacOSX;
using Telmeria.Utility;

namespace Telmeria.Hubic.Sync.ViewModel.SelectiveSync
{
    /// <summary>
    /// The container's top-level folders, ticked when synchronized. Unticked ones become the folder's
    /// ExcludedFolders on Save.
    /// </summary>
    public class SelectiveSyncViewModel : INotifyPropertyChanged
    {
        private readonly SynchronizedDir dir;
        /// <summary>
        /// Pending exclusions, copied from the folder at construction.
        /// </summary>
        private List<string> excluded;

        private PropertyChangedEventHandler propertyChanged;

        /// <summary>A handler added after the listing has finished is told at once.</summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                bool finished;
                // Pairs with the thread's lock: a handler is either in the delegate the thread
                // invokes or sees HasFinishedListing true, so it is told exactly once.
                lock (this)
                {
                    propertyChanged += value;
                    finished = HasFinishedListing;
                }
                if (finished)
                {
                    value(this, new PropertyChangedEventArgs("HasFinishedListing"));
                }
            }
            remove
            {
                propertyChanged -= value;
            }
        }

        public bool HasFinishedListing { get; private set; }

        public List<FolderViewModel> SynchronizationTree { get; } = new List<FolderViewModel>();

        public bool HasChanged
        {
            // Order and duplicates don't count: pending ["A","B"] against saved ["B","A"] is no
            // change.
            get { return !new HashSet<string>(excluded, MacOSPlatformManager.NameComparer).SetEquals(dir.ExcludedFolders); }
        }

        public SelectiveSyncViewModel(SynchronizedDir dir, string path)
        {
            this.dir = dir;
            excluded = dir.ExcludedFolders.ToList();
            new Thread(() =>
            {
                FolderViewModel root = new FolderViewModel { Path = path ?? dir.LocalPath, Activated = true };
                try
                {
                    // A remote path containing '/' yields its first segment; top-level files add
                    // nothing. Distinct here compares names case-sensitively.
                    root.Children = Model.Instance.Client.ListFiles()
                        .Where(f => f.Path.Contains('/'))
                        .Select(f => f.Path.Substring(0, f.Path.IndexOf('/')))
                        .Distinct()
                        .Select(name => new FolderViewModel { Path = name, Activated = !excluded.Contains(name, MacOSPlatformManager.NameComparer) })
                        .ToList();
                }
                catch (Exception e)
                {
                    // The root is still added below with no children, and HasFinishedListing is
                    // still raised.
                    Log.Main.Error("Remote folders not listed: {0}", e.Message);
                }
                PropertyChangedEventHandler handler;
                lock (this)
                {
                    SynchronizationTree.Add(root);
                    HasFinishedListing = true;
                    handler = propertyChanged;
                }
                handler?.Invoke(this, new PropertyChangedEventArgs("HasFinishedListing"));
            }) { IsBackground = true }.Start();
        }

        /// <summary>Takes the ticks into the pending selection; excluded folders not listed stay excluded.</summary>
        public void Apply()
        {
            // Needs the listing to have finished. For example, excluded ["A","Old"] with A ticked
            // and B unticked gives ["Old","B"].
            List<FolderViewModel> listed = SynchronizationTree[0].Children;
            excluded = excluded.Where(name => !listed.Any(f => MacOSPlatformManager.NameComparer.Equals(f.Path, name)))
                .Concat(listed.Where(f => f.Activated == false).Select(f => f.Path))
                .ToList();
        }

        public void Save()
        {
            dir.ExcludedFolders = excluded.ToList();
            dir.Save();
        }
    }
}
