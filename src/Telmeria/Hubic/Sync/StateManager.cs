/*
 * Holds the connection and synchronization state and notifies listeners on each real change. While
 * paused, Idle and SynchronizationInProgress are stored as Paused, so a pass can keep setting its
 * states.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class StateManager
    {
        public enum State { NotConnected, ConnectionInProgress, Idle, SynchronizationInProgress, Paused }

        private State state;
        private bool isPaused;

        public event EventHandler<StateChangedEventArgs> StateChangedEvent;

        public bool IsIndexing { get; set; }

        public State CurrentState
        {
            get { return state; }
            set
            {
                // The event is raised outside the lock, and a repeated value raises nothing.
                lock (this)
                {
                    if (isPaused && (value == State.Idle || value == State.SynchronizationInProgress))
                    {
                        value = State.Paused;
                    }
                    if (value == state)
                    {
                        return;
                    }
                    state = value;
                }
                StateChangedEvent?.Invoke(this, new StateChangedEventArgs(value));
            }
        }

        public bool IsPaused
        {
            get { return isPaused; }
            set
            {
                isPaused = value;
                // While not connected or connecting only the flag changes; a later Idle or
                // SynchronizationInProgress is then stored as Paused.
                if (state != State.NotConnected && state != State.ConnectionInProgress)
                {
                    CurrentState = value ? State.Paused : State.Idle;
                }
            }
        }
    }
}
