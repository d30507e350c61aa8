/*
 * Keeps the last keep log lines in memory and, when an entry reaches the configured level and the
 * user allows bug reporting, sends all kept lines to the server as one report. Each entry is
 * queued and trimmed before that check, so lower-level lines still show up as context in later
 * reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmeria.Utility;
using Telmeria.WS;

namespace Telmeria.Hubic.Sync.Miscellaneous
{
    public class BugReportLogger : ILogger
    {
        private readonly string app;
        private readonly string version;
        private readonly string organization;
        private readonly LogLevel level;
        private readonly int keep;
        private readonly Queue<string> entries = new Queue<string>();

        public BugReportLogger(string app, string version, string organization, LogLevel level, int keep)
        {
            this.app = app;
            this.version = version;
            this.organization = organization;
            this.level = level;
            this.keep = keep;
        }

        public void Write(LogLevel entryLevel, string message)
        {
            List<string> report;
            lock (entries)
            {
                entries.Enqueue(string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, entryLevel, message));
                // With keep = 3, a fourth entry drops the oldest; a keep of zero or less leaves
                // the queue empty after each write.
                while (entries.Count > keep)
                {
                    entries.Dequeue();
                }
                if (entryLevel < level || !GlobalOptions.Instance.AllowBugReporting)
                {
                    return;
                }
                // A copy is taken so the send works on fixed lines while other threads keep
                // writing.
                report = entries.ToList();
            }
            // The report is sent outside the lock, and a failed send is ignored.
            try
            {
                new HubicClient(GlobalOptions.Instance.ServerUrl).SendBugReport(app, version, organization, report);
            }
            catch (Exception)
            {
            }
        }
    }
}
