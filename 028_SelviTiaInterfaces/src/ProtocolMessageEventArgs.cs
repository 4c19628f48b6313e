/*
 * Holds one protocol frame: identifier, extended-ID flag, data bytes and length.
 */
using System;
using System.Linq;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Parameters for message reporting from protocols.
    /// </summary>
    public class ProtocolMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves every property at its default so each can be set afterwards.
        /// </summary>
        public ProtocolMessageEventArgs()
        {

        }

        public ProtocolMessageEventArgs(bool extended, uint id, byte[] data, byte length)
        {
            Extended = extended;
            ID = id;
            // The array is stored by reference, not copied.
            Data = data;
            MessageLength = length;
        }

        public uint ID { get; set; }
        public byte[] Data { get; set; }

        public bool Extended { get; set; }
        public byte MessageLength { get; set; }
    }
}
