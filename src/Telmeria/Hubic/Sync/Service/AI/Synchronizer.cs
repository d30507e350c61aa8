/*
 * Runs one two-way synchronization pass between the local folder of the synchronized directory
 * named "default" and the remote file list. Run resolves the folder, raises the start and end
 * status events and sets the shared application state. Pass lists both sides into the local and
 * remote dictionaries and judges every path against the FileIndex entry from the last pass. It
 * then uploads, downloads, deletes remotely and deletes locally, in that order. Each item goes
 * through Do, which polls the stop callback, turns an item failure into a left-out path and saves
 * the index every 20 items.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Telmeria.Hubic.Sync.AI;
using Telmeria.Hubic.Sync.Database;
using Telmeria.Hubic.Sync.MacOSX;
using Telmeria.Utility;
using Telmeria.WS;
using ConflictKind = Telmeria.Hubic.Sync.ConflictEventArgs.ConflictKind;
using eStatus = Telmeria.Hubic.Sync.SynchronizationStatusEventArgs.eStatus;

namespace Telmeria.Hubic.Sync.Service.AI
{
    /// <summary>
    /// One pass over the "default" folder: lists both sides, decides each path against the index of the
    /// last synchronized state, then uploads, downloads and deletes. ApiProxy runs one pass at a time.
    /// </summary>
    public class Synchronizer
    {
        /// <summary>
        /// Size and hash of one file on one side; local and remote hashes are compared directly, so
        /// a path whose two Md5 values match counts as identical.
        /// </summary>
        private class FileState
        {
            public long Size;
            public string Md5;
        }

        /// <summary>
        /// Polled by Do before each item; true makes Do throw OperationCanceledException, which Run
        /// catches and reports as Stopped.
        /// </summary>
        private readonly Func<bool> mustStop;
        private SynchronizedDir dir;
        private string root;
        private HubicClient client;
        /// <summary>
        /// Last synchronized state per relative path (size, local hash, remote hash) plus left-out
        /// paths; saved by Do every 20 items and once more by Run at the end.
        /// </summary>
        private FileIndex index;
        /// <summary>
        /// Previous left-out paths, used only by LeaveOut so that a conflict that persists from
        /// pass to pass raises one event, not one per pass.
        /// </summary>
        private HashSet<string> lastLeftOut;
        /// <summary>
        /// Relative path with '/' separators, such as "docs/a.txt", mapped to the state of each
        /// readable local file outside excluded folders.
        /// </summary>
        private Dictionary<string, FileState> local;
        private Dictionary<string, FileState> remote;
        /// <summary>
        /// Limits QuotaExceeded to one event per run, however many uploads fail on quota.
        /// </summary>
        private bool quotaRaised;
        /// <summary>
        /// Items handled by Do; never reset, so the save cadence carries over from run to run.
        /// </summary>
        private int done;

        /// <summary>
        /// Replaced at each start by Run; Pass sets the totals before each phase and the item
        /// actions increment the completed counts.
        /// </summary>
        public SynchronizationStatus Status { get; private set; } = new SynchronizationStatus();

        /// <param name="mustStop">true when the pass must end between two items (paused, stopped, signed out)</param>
        public Synchronizer(Func<bool> mustStop)
        {
            this.mustStop = mustStop;
        }

        public void Run()
        {
            Model model = Model.Instance;
            try
            {
                dir = model.PathController.GetSynchronizedDirByName("default");
            }
            catch (RootPathController.SynchronizationDirNotFoundException)
            {
                dir = null;
            }
            // Any of these cases ends the run with Unstarted, before any state, counter or index
            // changes.
            if (dir == null || dir.LocalPath == "" || !Directory.Exists(dir.LocalPath))
            {
                Raise(eStatus.Unstarted);
                return;
            }
            root = dir.LocalPath;
            client = model.Client;
            Status = new SynchronizationStatus();
            quotaRaised = false;
            Raise(eStatus.Started);
            model.StateManager.CurrentState = StateManager.State.SynchronizationInProgress;
            // Set only when Pass returns normally; a cancellation and any other exception both end
            // in Stopped.
            bool finished = false;
            try
            {
                Pass();
                finished = true;
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                Log.Main.Error("Synchronization stopped: {0}", e.Message);
            }
            // Runs after success, cancellation or failure alike, so the indexing flag is cleared
            // and whatever the index recorded so far is kept. The null check covers a first run
            // whose Pass failed before the index was loaded.
            model.StateManager.IsIndexing = false;
            index?.Save();
            // Idle is set only while signed in; otherwise the current state is left as it is.
            if (model.IsLogged)
            {
                model.StateManager.CurrentState = StateManager.State.Idle;
            }
            Raise(finished ? eStatus.Finished : eStatus.Stopped);
            // Failures here are ignored and don't change the outcome already raised.
            try
            {
                model.RefreshQuota();
                model.Publication.Load();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Decides every path first, with IsIndexing set, then carries out the four lists. During
        /// the decision stage the only changes are index updates and conflict renames.
        /// </summary>
        private void Pass()
        {
            Model.Instance.StateManager.IsIndexing = true;
            index = FileIndex.Get(dir.Name);
            index.Bind(root, Model.Instance.Option.Identifiers?.Login);
            // The returned set only serves to tell newly left-out paths from those already
            // reported.
            lastLeftOut = index.ResetLeftOut();
            // Excluded folders leave the index, so that ticking them again copies their files instead of deleting them.
            index.Paths().Where(IsExcluded).ToList().ForEach(index.Remove);
            local = new Dictionary<string, FileState>();
            ListLocal(root, "");
            // Excluded remote paths are dropped here, just as ListLocal skips excluded local
            // folders, so neither side sees them.
            remote = client.ListFiles().Where(f => !IsExcluded(f.Path)).ToDictionary(f => f.Path, f => new FileState { Size = f.Size, Md5 = f.Md5 });

            // Listed paths only; paths known only to the index join in the decision loop.
            List<string> all = local.Keys.Union(remote.Keys).ToList();
            // Every member of a group that NameComparer treats as one name is left out, not just
            // the extras, so no copy wins.
            foreach (IGrouping<string, string> same in all.GroupBy(p => p, MacOSPlatformManager.NameComparer).Where(g => g.Count() > 1))
            {
                foreach (string path in same)
                {
                    LeaveOut(path, ConflictKind.MultipleFilenameCase);
                }
            }
            foreach (string path in all)
            {
                // A control character or a backslash makes the name illegal. Otherwise the whole
                // path is capped at 1024 UTF-8 bytes and each '/' part at 255, so a 150-letter
                // name in a two-byte script (300 bytes) is too long. The else-if gives each path
                // at most one of these two kinds.
                if (path.Any(c => char.IsControl(c) || c == '\\'))
                {
                    LeaveOut(path, ConflictKind.IllegalName);
                }
                else if (Encoding.UTF8.GetByteCount(path) > 1024 || path.Split('/').Any(n => Encoding.UTF8.GetByteCount(n) > 255))
                {
                    LeaveOut(path, ConflictKind.NameTooLong);
                }
            }

            List<string> uploads = new List<string>();
            List<string> downloads = new List<string>();
            List<string> localDeletions = new List<string>();
            List<string> remoteDeletions = new List<string>();
            // Indexed paths are included so that a file deleted on one side is still decided.
            // ToList fixes the set before the loop changes the index.
            foreach (string path in all.Union(index.Paths()).Where(p => !index.IsLeftOut(p) && !IsExcluded(p)).ToList())
            {
                FileState l, r;
                local.TryGetValue(path, out l);
                remote.TryGetValue(path, out r);
                FileIndex.Entry last = index.Find(path);
                // A side counts as changed when it exists and has no entry or differs from it:
                // locally by size or hash, remotely by hash only.
                bool localChanged = l != null && (last == null || l.Size != last.Size || l.Md5 != last.LocalMd5);
                bool remoteChanged = r != null && (last == null || r.Md5 != last.RemoteMd5);
                // Both sides present: matching hashes only refresh the index, a change on one side
                // alone copies it over the other, and a change on both or neither makes a conflict
                // copy. For example, local edited and remote as indexed gives true and false, so
                // an upload.
                if (l != null && r != null)
                {
                    if (l.Md5 == r.Md5)
                    {
                        index.Set(path, l.Size, l.Md5, r.Md5);
                    }
                    else if (localChanged != remoteChanged)
                    {
                        (localChanged ? uploads : downloads).Add(path);
                    }
                    else
                    {
                        // The local copy is kept under a new name and uploaded, the remote one downloaded.
                        string copy = ConflictCopyName(path);
                        File.Move(LocalPath(path), LocalPath(copy));
                        // Added to local because the upload size total reads local[p]; it has no
                        // index entry yet.
                        local[copy] = l;
                        uploads.Add(copy);
                        downloads.Add(path);
                        Model.Instance.RaiseConflict(new ConflictEventArgs(ConflictKind.UnsolvedName, Item(path)));
                    }
                }
                else if (l != null)
                {
                    (localChanged ? uploads : localDeletions).Add(path);
                }
                else if (r != null)
                {
                    (remoteChanged ? downloads : remoteDeletions).Add(path);
                }
                else
                {
                    // Only the index knew the path, so its entry goes. In the one-sided branches
                    // above, an unchanged file means the other side deleted it and it is deleted
                    // too, while a new or changed file is copied over.
                    index.Remove(path);
                }
            }
            Model.Instance.StateManager.IsIndexing = false;

            Status.TotalUploads = uploads.Count;
            // Every upload path must be in local, which holds for conflict copies because they
            // were added above.
            Status.TotalBytesToUpload = uploads.Sum(p => local[p].Size);
            Status.TotalMiscOperations = localDeletions.Count + remoteDeletions.Count;
            foreach (string path in uploads)
            {
                Do(path, () =>
                {
                    byte[] data = File.ReadAllBytes(LocalPath(path));
                    string md5 = client.Upload(path, data);
                    // Hashing the bytes actually sent keeps the index in line with the server even
                    // if the file changed after listing.
                    index.Set(path, data.Length, FileIndex.Hash(new MemoryStream(data)), md5);
                    Status.CompletedUploads++;
                    Status.BytesUploaded += data.Length;
                });
            }
            // All downloads are checked together: if their total exceeds the free space on root's
            // drive, none runs and each is left out. For example, 3 GB needed with 2 GB free skips
            // them all.
            long needed = downloads.Sum(p => remote[p].Size);
            if (needed > new DriveInfo(Path.GetFullPath(root)).AvailableFreeSpace)
            {
                // Item("") targets the synchronized folder itself.
                Raise(eStatus.DiskSpaceFailed, Item(""), needed);
                downloads.ForEach(p => index.LeaveOut(p));
                downloads.Clear();
            }
            Status.TotalDownloads = downloads.Count;
            Status.TotalBytesToDownload = downloads.Sum(p => remote[p].Size);
            foreach (string path in downloads)
            {
                Do(path, () =>
                {
                    byte[] data = client.Download(path);
                    // A remote file can sit in folders that don't exist locally yet.
                    Directory.CreateDirectory(Path.GetDirectoryName(LocalPath(path)));
                    try
                    {
                        File.WriteAllBytes(LocalPath(path), data);
                    }
                    catch (Exception)
                    {
                        // A partly written file would pass for a local change.
                        File.Delete(LocalPath(path));
                        throw;
                    }
                    string md5 = FileIndex.Hash(new MemoryStream(data));
                    index.Set(path, data.Length, md5, md5);
                    Status.CompletedDownloads++;
                    Status.BytesDownloaded += data.Length;
                });
            }
            // A file already gone from the server (NotFound) counts as deleted, so its entry is
            // still removed.
            foreach (string path in remoteDeletions)
            {
                Do(path, () =>
                {
                    try
                    {
                        client.Delete(path);
                    }
                    catch (WebServiceException e) when (e.Status == WebserviceStatus.NotFound)
                    {
                    }
                    index.Remove(path);
                    Status.CompletedMiscOperations++;
                });
            }
            foreach (string path in localDeletions)
            {
                Do(path, () =>
                {
                    File.Delete(LocalPath(path));
                    // Folders emptied by the deletion go too, as the server keeps no empty folder.
                    for (string parent = Path.GetDirectoryName(Path.GetFullPath(LocalPath(path))); parent.Length > Path.GetFullPath(root).TrimEnd('/').Length && !Directory.EnumerateFileSystemEntries(parent).Any(); parent = Path.GetDirectoryName(parent))
                    {
                        // Walks upward from the deleted file's folder and stops at the first
                        // non-empty folder or at root. For example, deleting root/a/b/f.txt
                        // removes b and then a when each becomes empty.
                        Directory.Delete(parent);
                    }
                    index.Remove(path);
                    Status.CompletedMiscOperations++;
                });
            }
        }

        /// <summary>
        /// Runs one item; a failure leaves the path out of this pass, a lost connection ends the pass.
        /// </summary>
        private void Do(string path, Action action)
        {
            // Checked before each item, so a stop takes effect between items, never during a
            // transfer.
            if (mustStop())
            {
                throw new OperationCanceledException();
            }
            try
            {
                action();
            }
            catch (WebServiceException e) when (e.Status == WebserviceStatus.ConnectionFailure || e.Status == WebserviceStatus.Timeout || e.Status == WebserviceStatus.Unauthorized)
            {
                // These leave Pass; Run logs them as a failure and raises Stopped.
                throw;
            }
            catch (Exception e)
            {
                // The path is marked left out, so the shell status shows an error for it, and the
                // pass goes on with the next item.
                index.LeaveOut(path);
                Log.Main.Error("{0} not synchronized: {1}", path, e.Message);
                if ((e as WebServiceException)?.Status == WebserviceStatus.QuotaExceeded && !quotaRaised)
                {
                    quotaRaised = true;
                    Raise(eStatus.QuotaExceeded);
                }
            }
            // Raised for every item, failed or not; only a stop or a rethrown exception skips it.
            Raise(eStatus.UpdateProgression, Item(path));
            // Saves after items 20, 40, 60 and so on, so a pass that ends early keeps most of its
            // recorded state.
            if (++done % 20 == 0)
            {
                index.Save();
            }
        }

        /// <summary>
        /// Recursive walk where prefix is folder's relative path with a trailing '/', "" at root,
        /// so root/a/b.txt gets the key "a/b.txt".
        /// </summary>
        private void ListLocal(string folder, string prefix)
        {
            foreach (string file in Directory.GetFiles(folder))
            {
                try
                {
                    using (FileStream stream = File.OpenRead(file))
                    {
                        // Length is read before hashing, and each file is read in full once.
                        local[prefix + Path.GetFileName(file)] = new FileState { Size = stream.Length, Md5 = FileIndex.Hash(stream) };
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // An unreadable file (a dangling link, no permission) is left out, not taken as deleted.
                    index.LeaveOut(prefix + Path.GetFileName(file));
                }
            }
            foreach (string sub in Directory.GetDirectories(folder))
            {
                string name = prefix + Path.GetFileName(sub) + "/";
                // Only the first segment matters to IsExcluded, so deeper folders under an
                // included top folder always pass.
                if (!IsExcluded(name))
                {
                    ListLocal(sub, name);
                }
            }
        }

        /// <summary>Selective sync excludes top-level folders.</summary>
        private bool IsExcluded(string path)
        {
            // For example, "Photos/x.jpg" is excluded when ExcludedFolders holds "Photos". A
            // top-level file has no slash and a leading '/' gives 0, so neither is excluded.
            int slash = path.IndexOf('/');
            return slash > 0 && dir.ExcludedFolders.Contains(path.Substring(0, slash), MacOSPlatformManager.NameComparer);
        }

        private void LeaveOut(string path, ConflictKind kind)
        {
            // Raises the conflict only when index.LeaveOut returns true and the previous pass had
            // not left the path out.
            if (index.LeaveOut(path) && !lastLeftOut.Contains(path))
            {
                Model.Instance.RaiseConflict(new ConflictEventArgs(kind, Item(path)));
            }
        }

        private static string ConflictCopyName(string path)
        {
            // folder keeps everything up to the last '/', "" for a top-level file. For example,
            // "docs/report.pdf" becomes "docs/report (conflict <local time to the second>).pdf".
            string folder = path.Substring(0, path.LastIndexOf('/') + 1);
            string name = path.Substring(folder.Length);
            return folder + Path.GetFileNameWithoutExtension(name) + " (conflict " + DateTime.Now.ToString("yyyyMMdd-HHmmss") + ")" + Path.GetExtension(name);
        }

        private string LocalPath(string path)
        {
            return RootPathController.Combine(root, path);
        }

        private SyncItem Item(string path)
        {
            return new SyncItem(dir, path, LocalPath(path));
        }

        private void Raise(eStatus status, SyncItem target = null, long bytesNeeded = 0)
        {
            Model.Instance.RaiseSynchronizationStatus(new SynchronizationStatusEventArgs(status, target, bytesNeeded));
        }
    }
}
