/*
 * Formats a byte count with the largest unit from B to PB that keeps the value under 1024, with at
 * most one decimal and a dot separator.
 */
using System.Globalization;

namespace Telmeria.Hubic.Sync.Miscellaneous
{
    public static class Measure
    {
        private static readonly string[] units = { "B", "KB", "MB", "GB", "TB", "PB" };

        public static string GetHumanFriendlyValue(long bytes)
        {
            double value = bytes;
            int unit = 0;
            // E.g. 1536 bytes: 1536 / 1024 = 1.5, giving "1.5 KB"; 1023 stays "1023 B".
            while (value >= 1024 && unit < units.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.#", CultureInfo.InvariantCulture) + " " + units[unit];
        }
    }
}
