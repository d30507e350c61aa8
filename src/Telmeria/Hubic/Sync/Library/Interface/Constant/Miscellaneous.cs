/*
 * Gives the configuration directory, .config/hubiC under the HOME environment variable, recomputed
 * on every read.
 */
using System;
using System.IO;

namespace Telmeria.Hubic.Sync.Library.Interface.Constant
{
    public static class Miscellaneous
    {
        public static string CONF_DIRECTORY
        {
            get { return Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".config", "hubiC"); }
        }
    }
}
