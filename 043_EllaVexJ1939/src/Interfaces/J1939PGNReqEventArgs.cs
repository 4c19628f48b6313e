/*
 * Reports a requested PGN to J1939PGNReq handlers with its destination and source addresses;
 * properties are settable only inside this assembly.
 */
using System;

namespace EllaVex.J1939.Interfaces
{
    public class J1939PGNReqEventArgs : EventArgs
    {
        public uint PGN { get; internal set; }
        public uint Dest { get; internal set; }
        public uint Src { get; internal set; }

        public J1939PGNReqEventArgs(uint pgn, uint dest, uint src)
        {
            this.PGN = pgn;
            this.Dest = dest;
            this.Src = src;
        }
    }
}
