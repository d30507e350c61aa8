/*
 * Appends each message as one line (local timestamp, level, text) to a file whose folder is
 * created at construction; the lock keeps this instance's writes from interleaving.
 */
using System;
using System.IO;

namespace Telmeria.Utility
{
    public class FileLogger : ILogger
    {
        private readonly string path;

        public FileLogger(string path)
        {
            this.path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        public void Write(LogLevel level, string message)
        {
            lock (this)
            {
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
        }
    }
}
