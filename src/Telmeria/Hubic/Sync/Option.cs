/*
 * Stores the connection flag and login identifiers as JSON in account.json under the configuration
 * directory. Load returns a fresh empty Option when the file is missing; Save creates the
 * directory and overwrites the file.
 */
using System.IO;
using Newtonsoft.Json;

namespace Telmeria.Hubic.Sync
{
    public class Option
    {
        public bool IsConnected { get; set; }
        public Identifiers Identifiers { get; set; }

        private static string FilePath
        {
            get { return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "account.json"); }
        }

        public static Option Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Option>(File.ReadAllText(FilePath)) : new Option();
        }

        public void Save()
        {
            Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this));
        }
    }
}
