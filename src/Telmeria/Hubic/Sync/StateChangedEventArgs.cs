/*
 * Carries the state a StateManager has just switched to, for StateChangedEvent handlers.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateManager.State NewState { get; }

        public StateChangedEventArgs(StateManager.State newState)
        {
            NewState = newState;
        }
    }
}
