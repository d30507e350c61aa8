/*
 * Platform setup: creates the configuration directory and switches NameComparer from ordinal to
 * ordinal case-insensitive comparison of names, which stays ordinal until Setup runs.
 */
using System;
using System.IO;

namespace Telmeria.Hubic.Sync.MacOSX
{
    public static class MacOSPlatformManager
    {
        public static StringComparer NameComparer { get; private set; } = StringComparer.Ordinal;

        public static void Setup()
        {
            Directory.CreateDirectory(Library.Interface.Constant.Miscellaneous.CONF_DIRECTORY);
            NameComparer = StringComparer.OrdinalIgnoreCase;
        }
    }
}
