/*
 * Carries a transmitted message to J1939MsgTx handlers; code in this assembly may replace Msg.
 */
using System;

namespace EllaVex.J1939.Interfaces
{
    public class J1939MsgTxEventArgs : EventArgs
    {
        public IJ1939Message Msg { get; internal set; }

        public J1939MsgTxEventArgs(IJ1939Message msg)
        {
            this.Msg = msg;
        }
    }
}
