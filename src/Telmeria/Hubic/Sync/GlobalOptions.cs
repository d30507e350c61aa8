/*
 * Holds the application-wide options as one lazily created instance, read from options.json on
 * first access or built from the field defaults, and written back at once. Only fields marked
 * JsonProperty go into the file. Each setter goes through Set, which stores the value, rewrites
 * the file and raises Changed, so listeners see a value that's already saved.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Telmeria.Hubic.Sync
{
    [JsonObject(MemberSerialization.OptIn)]
    public class GlobalOptions : IDisposable
    {
        private static readonly object sync = new object();
        private static GlobalOptions instance;

        /// <summary>
        /// Minutes between passes; 5 by default and after LoadDefaultValues.
        /// </summary>
        [JsonProperty] private uint timeBetweenSynchronization = 5;
        [JsonProperty] private bool allowBugReporting;
        [JsonProperty] private bool displayBalloons = true;
        /// <summary>
        /// A new GUID is kept only when the file lacks one; the save on first load then writes it,
        /// and no setter exists to change it.
        /// </summary>
        [JsonProperty] private string organizationUuid = Guid.NewGuid().ToString();
        [JsonProperty] private string serverUrl = "http://localhost:8290/";

        public event EventHandler Changed;

        public static GlobalOptions Instance
        {
            get
            {
                lock (sync)
                {
                    if (instance == null)
                    {
                        instance = File.Exists(FilePath) ? JsonConvert.DeserializeObject<GlobalOptions>(File.ReadAllText(FilePath)) : new GlobalOptions();
                        // Saving right after loading creates the file when it didn't exist and
                        // adds any field an older file lacked, with its default.
                        instance.Save();
                    }
                    return instance;
                }
            }
        }

        private static string FilePath
        {
            get { return Path.Combine(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY, "options.json"); }
        }

        public uint TimeBetweenSynchronization
        {
            get { return timeBetweenSynchronization; }
            set { Set(ref timeBetweenSynchronization, value); }
        }

        public bool AllowBugReporting
        {
            get { return allowBugReporting; }
            set { Set(ref allowBugReporting, value); }
        }

        public bool DisplayBalloons
        {
            get { return displayBalloons; }
            set { Set(ref displayBalloons, value); }
        }

        public string OrganizationUuid
        {
            get { return organizationUuid; }
        }

        public string ServerUrl
        {
            get { return serverUrl; }
            set { Set(ref serverUrl, value); }
        }

        public void LoadDefaultValues()
        {
            // These two fields are set directly, so only the displayBalloons call saves the file
            // and raises Changed, once for all three.
            timeBetweenSynchronization = 5;
            allowBugReporting = false;
            Set(ref displayBalloons, true);
        }

        public void Save()
        {
            Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        public void Dispose()
        {
            Save();
        }

        private void Set<T>(ref T field, T value)
        {
            field = value;
            Save();
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
