/*
 * Carries a received message to J1939MsgRx handlers; only this class can set it.
 */
using System;

namespace EllaVex.J1939.Interfaces
{
    public class J1939MsgRxEventArgs : EventArgs
    {
        public IJ1939Message Msg { get; private set; }

        public J1939MsgRxEventArgs(IJ1939Message msg)
        {
            this.Msg = msg;
        }
    }
}
