/*
 * Packs a raw CAN frame for NewProtocolMessage handlers; its properties can be changed only within
 * this assembly.
 */
using System;

namespace EllaVex.J1939.Interfaces
{
    public class ProtocolMessageEventArgs : EventArgs
    {
        public uint ID { get; internal set; }
        public byte[] Data { get; internal set; }
        public bool Extended { get; internal set; }
        /// <summary>
        /// Byte-sized, whereas AcceptMessage takes a uint length.
        /// </summary>
        public byte MessageLength { get; internal set; }

        public ProtocolMessageEventArgs(uint id, bool extended, byte messageLength, byte[] data)
        {
            this.ID = id;
            this.Extended = extended;
            this.MessageLength = messageLength;
            this.Data = data;
        }
    }
}
