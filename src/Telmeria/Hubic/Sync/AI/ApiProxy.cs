using System;
using System.Threading;
using Telmeria.Hubic.Sync.Service.AI;

namespace Telmeria.Hubic.Sync.AI
{
    /// <summary>
    /// Drives the synchronizer: a pass every TimeBetweenSynchronization minutes, on demand, or queued.
    /// One pass at a time, each on its own thread, none while paused.
    /// </summary>
    public class ApiProxy
    {
        private readonly Synchronizer synchronizer;
        private Timer timer;
        private Timer queueTimer;
        private long period;
        private bool stopped;
        private bool running;
        private bool pending;

        public ApiProxy()
        {
            synchronizer = new Synchronizer(() => stopped || Model.Instance.StateManager.IsPaused || !Model.Instance.IsLogged);
        }

        public void Start()
        {
            Stop();
            stopped = false;
            period = Period();
            timer = new Timer(_ => Request(), null, 0, period);
            GlobalOptions.Instance.Changed += OptionsChanged;
        }

        public void Stop()
        {
            stopped = true;
            GlobalOptions.Instance.Changed -= OptionsChanged;
            timer?.Dispose();
            queueTimer?.Dispose();
        }

        public void SynchronizeNow()
        {
            Request();
        }

        public void QueueEverything(int ms)
        {
            queueTimer?.Dispose();
            queueTimer = new Timer(_ => Request(), null, ms, Timeout.Infinite);
        }

        public SynchronizationStatus GetSynchronizationStatus()
        {
            // Counters of the running pass; none while idle.
            return running ? synchronizer.Status : new SynchronizationStatus();
        }

        /// <summary>The interval in milliseconds, at most the longest period a Timer takes (about 49 days).</summary>
        private static long Period()
        {
            return Math.Min(Math.Max(1u, GlobalOptions.Instance.TimeBetweenSynchronization) * 60000L, 4294967294L);
        }

        private void OptionsChanged(object sender, EventArgs e)
        {
            if (Period() != period)
            {
                period = Period();
                timer?.Change(period, period);
            }
        }

        /// <summary>A request made while a pass runs is run right after it.</summary>
        private void Request()
        {
            lock (this)
            {
                if (stopped || Model.Instance.StateManager.IsPaused)
                {
                    return;
                }
                if (running)
                {
                    pending = true;
                    return;
                }
                running = true;
            }
            new Thread(() =>
            {
                while (true)
                {
                    synchronizer.Run();
                    lock (this)
                    {
                        if (!pending || stopped || Model.Instance.StateManager.IsPaused)
                        {
                            running = pending = false;
                            return;
                        }
                        pending = false;
                    }
                }
            }) { IsBackground = true }.Start();
        }
    }
}
