/*
 * Models a J1939 frame on top of a CAN message by packing priority, PDU format, PDU specific and
 * source address into the 29-bit identifier, or unpacking them from it. PGN is built from PDU
 * specific, PDU format and the data page. Building from fields sets Id first and then assigns each
 * field itself. Copying another message takes its Id and rebuilds PGN from it.
 */
using System;
using Diagnostics.Communications;

namespace CommServices.Services.VCIs
{
    public class J1939Message : CANMessageEx
    {
        public byte PDUFormat { get; protected set; }
        public byte PDUSpecific { get; protected set; }
        public uint PGN { get; protected set; }
        public byte SourceAddress { get; protected set; }
        public byte Priority { get; protected set; }
        public byte DestinationAddress { get; protected set; }
        public byte GroupExtension { get; protected set; }

        public J1939Message(byte priority, byte pduFormat, byte pduSpecific, byte sourceAddress, bool isDataPage, byte groupExtension = 0)
        {
            // Priority goes in bits 26-28, PDU format in 16-23, PDU specific in 8-15 and source
            // address in 0-7; priority 6, format 0xEA, specific 0x00 and source 0xF9 give
            // 0x18EA00F9.
            Id = (((uint)priority & 0x7) << 26) | ((uint)(pduFormat) << 16) | (uint)((pduSpecific) << 8) | sourceAddress;

            Priority = priority;
            // Formats below 240 are PDU1, where PDU specific is the destination address; from 240
            // up the frame is broadcast, so the destination is 0xFF and the group extension
            // argument is kept.
            bool isP2P = pduFormat < 240;
            PDUFormat = pduFormat;
            PDUSpecific = pduSpecific;
            DestinationAddress = isP2P ? pduSpecific : (byte)0xFF;
            GroupExtension = isP2P ? (byte)0 : groupExtension;
            SourceAddress = sourceAddress;
            // On a little-endian machine these bytes read as dataPage << 16 | format << 8 |
            // specific, so format 0xFE, specific 0xCA and no data page give PGN 0xFECA.
            PGN = BitConverter.ToUInt32(new byte[] { PDUSpecific, PDUFormat, isDataPage ? (byte)0x01 : (byte)0x00, 0x00 }, 0);

            Protocol = CANProtocol.J1939;
        }

        public J1939Message(CANMessageEx message)
            : this(0, 0, 0, 0, false)
        {
            // A null message leaves the all-zero frame built by the chained constructor.
            if (message != null)
            {
                Id = message.Id;
                // PDUSpecific and PDUFormat were already decoded from Id by OnIdChanged, so this
                // rebuilds PGN from the copied Id, taking the data page from bit 24.
                PGN = BitConverter.ToUInt32(new byte[] { PDUSpecific, PDUFormat, (byte)((Id >> 24) & 0x01), 0x00 }, 0);
                Data = message.Data;
                Protocol = CANProtocol.J1939;
            }
        }
        protected override void OnIdChanged()
        {
            base.OnIdChanged();

            SourceAddress = (byte)(Id & 0xFF);
            PDUSpecific = (byte)((Id >> 8) & 0xFF);
            PDUFormat = (byte)((Id >> 16) & 0xFF);

            // Priority is not decoded here, and on the PDU1 branch GroupExtension keeps whatever
            // value it had.
            if (PDUFormat < 240)
            {
                DestinationAddress = PDUSpecific;
            }
            else
            {
                DestinationAddress = 0xFF;
                GroupExtension = PDUSpecific;
            }
        }
    }
}
