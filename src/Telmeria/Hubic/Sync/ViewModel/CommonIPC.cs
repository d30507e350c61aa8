/*
 * Answers per-path questions from the shell integration about the "default" synchronized folder:
 * badge status, publication state and URL, and publish or unpublish requests. Each entry point
 * first maps the absolute path through RelativePath. It gets null when signed out, when no folder
 * is set or when the path lies outside it, and then returns defaults or does nothing. Statuses are
 * judged against the FileIndex from the last pass, never against the server.
 */
using System;
using System.IO;
using System.Linq;
using Telmeria.Hubic.IPC;
using Telmeria.Hubic.Sync.Database;
using Telmeria.Hubic.Sync.MacOSX;

namespace Telmeria.Hubic.Sync.ViewModel
{
    /// <summary>
    /// What the Finder extension asks about a path: its synchronization status and its publication.
    /// </summary>
    public class CommonIPC
    {
        /// <summary>
        /// Paths outside the folder get the defaults: the default SyncStatus value with both flags
        /// false.
        /// </summary>
        public class ItemStatus
        {
            public SyncStatus Status;
            public bool IsPublished;
            public bool CanBePublished;
        }

        public ItemStatus GetItemStatus(string absolutePath)
        {
            ItemStatus item = new ItemStatus();
            SynchronizedDir dir;
            string path = RelativePath(absolutePath, out dir);
            if (path == null)
            {
                return item;
            }
            FileIndex index = FileIndex.Get(dir.Name);
            if (File.Exists(absolutePath))
            {
                item.Status = FileStatus(index, path, absolutePath, true);
                // Only a file whose size and hash match the index can be published.
                item.CanBePublished = item.Status == SyncStatus.SYNCHRONIZED;
                // A null Publication reads as not published.
                item.IsPublished = Model.Instance.Publication?.IsPublished(path) == true;
            }
            else if (Directory.Exists(absolutePath))
            {
                // A folder is checked by size only, so that no file under it is read.
                bool synchronized = Directory.EnumerateFiles(absolutePath, "*", SearchOption.AllDirectories)
                    .All(f => FileStatus(index, RelativePath(f, out dir), f, false) == SyncStatus.SYNCHRONIZED);
                // An empty folder has no files, so All holds and it shows as synchronized.
                item.Status = synchronized ? SyncStatus.SYNCHRONIZED : SyncStatus.UNSYNCHRONIZED;
            }
            return item;
        }

        public string GetPublishUrl(string absolutePath)
        {
            SynchronizedDir dir;
            string path = RelativePath(absolutePath, out dir);
            // Returns "" rather than null both outside the folder and when no URL is known.
            return (path == null ? null : Model.Instance.Publication?.GetUrl(path)) ?? "";
        }

        public void Publish(string absolutePath)
        {
            SynchronizedDir dir;
            string path = RelativePath(absolutePath, out dir);
            if (path != null)
            {
                Model.Instance.Publication.Publish(new SyncItem(dir, path, absolutePath));
            }
        }

        public void Unpublish(string absolutePath)
        {
            SynchronizedDir dir;
            string path = RelativePath(absolutePath, out dir);
            if (path != null)
            {
                Model.Instance.Publication.Unpublish(new SyncItem(dir, path, absolutePath));
            }
        }

        private static SyncStatus FileStatus(FileIndex index, string path, string absolutePath, bool hash)
        {
            // Left-out paths show as errors before anything else is checked.
            if (index.IsLeftOut(path))
            {
                return SyncStatus.ERROR;
            }
            FileIndex.Entry entry = index.Find(path);
            // Size is checked first, so most changed files are caught without reading them; the
            // hash is computed only when asked.
            if (entry == null || entry.Size != new FileInfo(absolutePath).Length)
            {
                return SyncStatus.UNSYNCHRONIZED;
            }
            if (hash)
            {
                using (FileStream stream = File.OpenRead(absolutePath))
                {
                    if (FileIndex.Hash(stream) != entry.LocalMd5)
                    {
                        return SyncStatus.UNSYNCHRONIZED;
                    }
                }
            }
            return SyncStatus.SYNCHRONIZED;
        }

        /// <summary>
        /// The path relative to the synchronized folder ("" for the folder itself), or null outside it
        /// or when not signed in.
        /// </summary>
        private static string RelativePath(string absolutePath, out SynchronizedDir dir)
        {
            dir = null;
            if (!Model.Instance.IsLogged)
            {
                return null;
            }
            try
            {
                dir = Model.Instance.PathController.GetSynchronizedDirByName("default");
            }
            catch (RootPathController.SynchronizationDirNotFoundException)
            {
                return null;
            }
            if (dir.LocalPath == "")
            {
                return null;
            }
            // Both are made absolute and lose trailing slashes, so "/data/Sync/" and
            // "/data/Sync/a/b" become "/data/Sync" and "/data/Sync/a/b".
            string root = Path.GetFullPath(dir.LocalPath).TrimEnd('/');
            string path = Path.GetFullPath(absolutePath).TrimEnd('/');
            // The root must match under NameComparer and be followed by '/' or the end, so
            // "/data/Syncs/f" is not inside "/data/Sync".
            if (path.Length < root.Length || !MacOSPlatformManager.NameComparer.Equals(path.Substring(0, root.Length), root)
                || (path.Length > root.Length && path[root.Length] != '/'))
            {
                return null;
            }
            // Math.Min maps the root itself to "", and "/data/Sync/a/b" to "a/b".
            return path.Substring(Math.Min(path.Length, root.Length + 1));
        }
    }
}
