/*
 * Carries a new connection state, with an optional exception, to event handlers.
 */
using System;

namespace SelviTia.Interfaces
{
    public class ConnectionStateChangeEventArgs : EventArgs
    {
        public ConnectionState State { get; private set; }
        public Exception Exception { get; private set; }

        public ConnectionStateChangeEventArgs(ConnectionState state, Exception ex)
        {
            State = state;
            // Stored as passed, so it may be null when no error occurred.
            Exception = ex;
        }
    }
}
