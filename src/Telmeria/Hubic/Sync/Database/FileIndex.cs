using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Telmeria.Hubic.Sync.Database
{
    /// <summary>
    /// Last synchronized state of a SynchronizedDir, kept per relative path, with the paths left out
    /// by a rule or failed in the last pass. One shared instance per file; every member locks it.
    /// </summary>
    public class FileIndex
    {
        public class Entry
        {
            public long Size;
            public string LocalMd5;
            public string RemoteMd5;
        }

        private static readonly Dictionary<string, FileIndex> loaded = new Dictionary<string, FileIndex>();

        public string LocalPath;
        public string Login;
        public Dictionary<string, Entry> Files = new Dictionary<string, Entry>();
        public HashSet<string> LeftOut = new HashSet<string>();
        private string file;

        public static FileIndex Get(string dirName)
        {
            string file = Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "index-" + dirName + ".json");
            lock (loaded)
            {
                FileIndex index;
                if (!loaded.TryGetValue(file, out index))
                {
                    index = File.Exists(file) ? JsonConvert.DeserializeObject<FileIndex>(File.ReadAllText(file)) : new FileIndex();
                    index.file = file;
                    loaded[file] = index;
                }
                return index;
            }
        }

        public static string Hash(Stream stream)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// An index made for another folder or account says nothing about this one: it starts empty.
        /// </summary>
        public void Bind(string localPath, string login)
        {
            lock (this)
            {
                if (LocalPath != localPath || Login != login)
                {
                    LocalPath = localPath;
                    Login = login;
                    Files.Clear();
                    LeftOut.Clear();
                }
            }
        }

        public Entry Find(string path)
        {
            lock (this)
            {
                Entry entry;
                Files.TryGetValue(path, out entry);
                return entry;
            }
        }

        public List<string> Paths()
        {
            lock (this)
            {
                return new List<string>(Files.Keys);
            }
        }

        public void Set(string path, long size, string localMd5, string remoteMd5)
        {
            lock (this)
            {
                Files[path] = new Entry { Size = size, LocalMd5 = localMd5, RemoteMd5 = remoteMd5 };
            }
        }

        public void Remove(string path)
        {
            lock (this)
            {
                Files.Remove(path);
            }
        }

        public bool IsLeftOut(string path)
        {
            lock (this)
            {
                return LeftOut.Contains(path);
            }
        }

        /// <summary>Returns false when the path was already left out.</summary>
        public bool LeaveOut(string path)
        {
            lock (this)
            {
                return LeftOut.Add(path);
            }
        }

        /// <summary>Starts a pass: returns the paths left out by the last one and forgets them.</summary>
        public HashSet<string> ResetLeftOut()
        {
            lock (this)
            {
                HashSet<string> last = LeftOut;
                LeftOut = new HashSet<string>();
                return last;
            }
        }

        public void Save()
        {
            lock (this)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, JsonConvert.SerializeObject(this));
            }
        }
    }
}
