/*
 * Keeps the list of synchronized folders, loaded once from SynchronizedDirStore, and writes the
 * whole list back after each change. Every access to the list locks it. Lookups return the stored
 * SynchronizedDir object itself, so a folder is changed on that object and then persisted with
 * Save, which also raises SynchronizedDirChanged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmeria.Hubic.Sync.Database;

namespace Telmeria.Hubic.Sync
{
    public class RootPathController
    {
        public class SynchronizationDirNotFoundException : Exception
        {
            public SynchronizationDirNotFoundException(string name) : base("No synchronized folder named " + name)
            {
            }
        }

        private readonly SynchronizedDirStore store = new SynchronizedDirStore();
        private readonly List<SynchronizedDir> dirs;

        public event EventHandler<SynchronizedDirChangedEventArgs> SynchronizedDirChanged;

        public RootPathController()
        {
            dirs = store.Load();
        }

        public SynchronizedDir GetSynchronizedDirByName(string name)
        {
            lock (dirs)
            {
                SynchronizedDir dir = dirs.Find(d => d.Name == name);
                if (dir == null)
                {
                    // Throws rather than returning null, so asking for an unknown name fails right
                    // here.
                    throw new SynchronizationDirNotFoundException(name);
                }
                return dir;
            }
        }

        public void CleanSynchronizedDir()
        {
            List<SynchronizedDir> all;
            lock (dirs)
            {
                // Works on a copy so the list isn't locked while Save raises its event; each
                // folder is saved and announced separately.
                all = dirs.ToList();
            }
            foreach (SynchronizedDir dir in all)
            {
                dir.LocalPath = "";
                dir.IsActive = false;
                dir.ExcludedFolders.Clear();
                Save(dir);
            }
        }

        public void EnsureDir(string name)
        {
            lock (dirs)
            {
                // Adds a folder only when no folder has that name, so calling this at every login
                // still leaves one default folder.
                if (!dirs.Any(d => d.Name == name))
                {
                    dirs.Add(new SynchronizedDir { Name = name });
                    store.Save(dirs);
                }
            }
        }

        public void Forget()
        {
            lock (dirs)
            {
                dirs.Clear();
                store.Save(dirs);
            }
        }

        internal void Save(SynchronizedDir dir)
        {
            lock (dirs)
            {
                // The whole list is written even though only one folder changed; the event is
                // raised after the lock is released.
                store.Save(dirs);
            }
            SynchronizedDirChanged?.Invoke(this, new SynchronizedDirChangedEventArgs(dir));
        }

        public static string Combine(string root, string relativePath)
        {
            // Leading slashes are trimmed because Path.Combine returns the second path alone when
            // it is rooted; e.g. root /home/a with /docs/x gives /home/a/docs/x.
            return Path.Combine(root, relativePath.TrimStart('/'));
        }
    }
}
