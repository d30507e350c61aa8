/*
 * Carries no data; raised once a login has finished every setup step.
 */
using System;

namespace Telmeria.Hubic.Sync
{
    public class InitializationDoneEventArgs : EventArgs
    {
    }
}
