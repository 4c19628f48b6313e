using System;

namespace EllaVex.Modules.Protocols.CAN
{
    /// <summary>
    /// A CAN frame received from the device (the counterpart of AcceptProtocolMessage's id/extended/data/length form).
    /// </summary>
    public class CANMessage
    {
        public uint ID { get; set; }
        public bool Extended { get; set; }
        public byte[] Data { get; set; }
        public byte MessageLength { get; set; }
    }
}
