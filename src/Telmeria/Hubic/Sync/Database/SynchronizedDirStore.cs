/*
 * Loads and saves the whole list of synchronized folders as indented JSON in synchronizedDirs.json
 * under the configuration directory. A missing file loads as an empty list; Save creates the
 * directory first and overwrites the file with the full list each time.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Telmeria.Hubic.Sync.Database
{
    public class SynchronizedDirStore
    {
        private static string FilePath
        {
            get { return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "synchronizedDirs.json"); }
        }

        public List<SynchronizedDir> Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<List<SynchronizedDir>>(File.ReadAllText(FilePath)) : new List<SynchronizedDir>();
        }

        public void Save(List<SynchronizedDir> dirs)
        {
            Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(dirs, Formatting.Indented));
        }
    }
}
