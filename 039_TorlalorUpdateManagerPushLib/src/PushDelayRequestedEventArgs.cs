/*
 * Event data holding a single delay duration, set once in the constructor.
 */
using System;

namespace Torlalor.UpdateManager.PushLib
{
    public class PushDelayRequestedEventArgs : EventArgs
    {
        public TimeSpan Delay { get; private set; }
        public PushDelayRequestedEventArgs(TimeSpan delay)
        {
            Delay = delay;
        }
    }
}
