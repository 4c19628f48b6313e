/*
 * Models a CANopen frame on top of CANMessageEx, either decoded from a received CANMessageEx or
 * built for sending. The decoding constructor splits the identifier into node id and function
 * code, raises one of the SDO, PDO or heartbeat flags, and then reads the SDO fields or the
 * heartbeat state from the data bytes. The Build methods fill a new 8-byte Data array and set Id
 * to a base of 0x600 for requests or 0x580 for responses, plus the node id. They do not touch
 * COBId, FunctionCode or the flags. Every Id assignment goes through the base setter, which calls
 * OnIdChanged.
 */
using System;
using System.Runtime.CompilerServices;

using CommServices.Services.Comms;



namespace CommServices.Services.VCIs
{
    public class CANOpenMessage : CANMessageEx
    {
        /// <summary>
        /// Leaves Id at 0 and Data null; call one of the Build methods before using the frame.
        /// </summary>
        public CANOpenMessage()
        {
        }

        /// <summary>
        /// Decodes a received frame: the COB-ID gives the function code (bits 10..7) and node (bits
        /// 6..0); an SDO carries command, index, sub-index and 4 payload bytes, a heartbeat the
        /// device state.
        /// </summary>
        public CANOpenMessage( CANMessageEx message )
            : base( message.Id, message.Data, message.IsExtendedMessage )
        {
            // COBId keeps the whole identifier, so the node and function code can still be read
            // from it after decoding.
            this.COBId = message.Id;
            this.NodeId = (byte)( message.Id & 0x7F );
            // NodeId must be set first, because function code 0x01 is told apart as SYNC or EMCY
            // only by whether NodeId is zero. For example, Id 0x581 gives node 0x01 and (0x581 >>
            // 7) & 0x0F = 0x0B, so the frame is TSDO.
            this.SetMessageFunctionCode( (byte)( ( message.Id >> 7 ) & 0x0F ) );
            // SDO fields are read only from frames with at least 8 data bytes; shorter SDO frames
            // keep Command, Index, SubIndex and Payload at their defaults, and Payload stays null.
            if( this.IsServiceDataObject && message.Data != null && message.Data.Length >= 8 )
            {
                this.Command = message.Data[0];
                // Index is little-endian on the wire. Data bytes 0x18 at [1] and 0x10 at [2] give
                // Index 0x1018.
                this.Index = (UInt32)( message.Data[1] | message.Data[2] << 8 );
                this.SubIndex = message.Data[3];
                this.Payload = new byte[] { message.Data[4], message.Data[5], message.Data[6], message.Data[7] };
                // Passes the FunctionCode set above, because the same specifier bits map to
                // different members for TSDO and RSDO.
                this.SetMessageCommandSpecifier( message.Data[0], this.FunctionCode );
            }
            else if( this.IsHeartbeatMessage && message.Data != null && message.Data.Length > 0 )
            {
                // Masks off the top bit of the first byte, so 0x85 gives state 0x05. Id 0x705
                // decodes as HEARTBEAT from node 5.
                this.DeviceState = (CANOpenDeviceState)( message.Data[0] & 0x7F );
            }
        }

        /// <summary>
        /// Lays out an SDO request and addresses it to 0x600 plus the node id, so node 5 gives
        /// 0x605. Convert.ToUInt32 on a uint returns the same value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildSDORequest( byte nodeId, byte command, UInt16 index, byte subIndex, Byte[] data )
        {
            this.BuildSDORequestBase( nodeId, command, index, subIndex, data );
            UInt32 arbitrationId = (UInt32)( 0x600 + this.NodeId );
            this.Id = Convert.ToUInt32( arbitrationId );
        }

        /// <summary>
        /// Builds one segment frame: the command byte followed by up to 7 bytes of data starting at
        /// startIndex. If fewer than 7 bytes remain, the rest stay zero. With 10 data bytes and
        /// startIndex 7, Data[1..3] take data[7..9] and Data[4..7] stay 0. Command, Index, SubIndex
        /// and Payload are not set here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildSDORequestSegmentFrame( byte nodeId, byte command, Byte[] data, int startIndex )
        {
            this.NodeId = nodeId;
            this.Data = new byte[8];
            Data[0] = command;

            for( int i = 0; ( i < 7 ) && ( ( i + startIndex ) < data.Length ); i++ )
            {
                Data[1 + i] = data[i + startIndex];
            }

            UInt32 arbitrationId = (UInt32)( 0x600 + this.NodeId );
            this.Id = Convert.ToUInt32( arbitrationId );
        }

        /// <summary>
        /// Shared layout for requests and responses: command, then index, then sub-index, then four
        /// payload bytes, each mirrored into the matching properties. data must be non-null and at
        /// most four bytes long, since Data[4 + i] and Payload[i] have room for only four. Shorter
        /// data leaves zeros at the end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildSDORequestBase( byte nodeId, byte command, ushort index, byte subIndex, byte[] data )
        {
            this.NodeId = nodeId;
            this.Data = new byte[8];
            Data[0] = command;
            this.Command = command;
            this.Index = index;
            this.SubIndex = subIndex;

            byte[] indexBytes = BitConverter.GetBytes( index );
            // Picks the bytes by host byte order, so the frame always holds the low byte first.
            // Index 0x1018 becomes Data[1] = 0x18 and Data[2] = 0x10 on either kind of host.
            Data[1] = BitConverter.IsLittleEndian ? indexBytes[0] : indexBytes[1];
            Data[2] = BitConverter.IsLittleEndian ? indexBytes[1] : indexBytes[0];
            Data[3] = subIndex;

            this.Payload = new byte[4];

            for( int i = 0; i < data.Length; i++ )
            {
                Data[4 + i] = data[i];
                this.Payload[i] = data[i];
            }
        }

        /// <summary>
        /// Same layout as a request, but addressed to 0x580 plus the node id, so node 5 gives
        /// 0x585.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BuildSDOResponse( byte nodeId, byte command, UInt16 index, byte subIndex, Byte[] data )
        {
            this.BuildSDORequestBase( nodeId, command, index, subIndex, data );
            UInt32 arbitrationId = (UInt32)( 0x580 + this.NodeId );
            this.Id = Convert.ToUInt32( arbitrationId );
        }

        /// <summary>
        /// Gets the node id.
        /// </summary>
        /// <value>
        /// The address of the node.
        /// </value>
        public byte NodeId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Gets the communication object identifier.
        /// </summary>
        /// <value>
        /// The communication object identifier.
        /// </value>
        public UInt32 COBId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Set only by the decoding constructor, from bits 10 to 7 of the identifier.
        /// </summary>
        public CANOpenFunctionCode FunctionCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Meaningful only for heartbeat frames; any other frame keeps the enum's default value.
        /// </summary>
        public CANOpenDeviceState DeviceState
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Gets the command.
        /// </summary>
        /// <value>
        /// The command.
        /// </value>
        public byte Command
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// Gets the index.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public UInt32 Index
        {
            // Holds only 16 bits, although the type is UInt32.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// Gets the sub index.
        /// </summary>
        /// <value>
        /// The sub index.
        /// </value>
        public UInt32 SubIndex
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// This flag and the two after it are set only to true, and only by SetMessageFunctionCode.
        /// At most one of them is true for a frame.
        /// </summary>
        public bool IsHeartbeatMessage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        public bool IsServiceDataObject
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        public bool IsProcessDataObject
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// Assigned only for TSDO or RSDO frames with at least 8 data bytes; any other frame keeps
        /// the default.
        /// </summary>
        public CANOpenCommandSpecifier CommandSpecifier
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// Copies data bytes 4 to 7 of an SDO frame. It is null until decoding or
        /// BuildSDORequestBase fills it.
        /// </summary>
        public byte[] Payload
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetMessageFunctionCode( byte messageValue )
        {
            // Values 0x0D and 0x0F, and anything above 0x0E, fall through to UNKNOWN.
            switch( messageValue )
            {
                case 0x00:

                    this.FunctionCode = CANOpenFunctionCode.NMT;
                    break;

                case 0x01:

                    // Identifier 0x080 decodes as SYNC, while 0x081 to 0x0FF decode as EMCY from
                    // nodes 1 to 127.
                    if( 0 == this.NodeId )
                    {
                        this.FunctionCode = CANOpenFunctionCode.SYNC;
                    }
                    else
                    {
                        this.FunctionCode = CANOpenFunctionCode.EMCY;
                    }
                    break;

                case 0x02:

                    this.FunctionCode = CANOpenFunctionCode.TIME;
                    break;
                case 0x03:

                    this.FunctionCode = CANOpenFunctionCode.TPDO1;
                    IsProcessDataObject = true;
                    break;

                case 0x04:

                    this.FunctionCode = CANOpenFunctionCode.RPDO1;
                    IsProcessDataObject = true;
                    break;

                case 0x05:

                    this.FunctionCode = CANOpenFunctionCode.TPDO2;
                    IsProcessDataObject = true;
                    break;

                case 0x06:

                    this.FunctionCode = CANOpenFunctionCode.RPDO2;
                    IsProcessDataObject = true;
                    break;
                case 0x07:

                    this.FunctionCode = CANOpenFunctionCode.TPDO3;
                    IsProcessDataObject = true;
                    break;

                case 0x08:

                    this.FunctionCode = CANOpenFunctionCode.RPDO3;
                    IsProcessDataObject = true;
                    break;

                case 0x09:

                    this.FunctionCode = CANOpenFunctionCode.TPDO4;
                    IsProcessDataObject = true;
                    break;

                case 0x0A:

                    this.FunctionCode = CANOpenFunctionCode.RPDO4;
                    IsProcessDataObject = true;
                    break;

                case 0x0B:

                    this.FunctionCode = CANOpenFunctionCode.TSDO;
                    IsServiceDataObject = true;
                    break;

                case 0x0C:

                    this.FunctionCode = CANOpenFunctionCode.RSDO;
                    IsServiceDataObject = true;
                    break;

                case 0x0E:

                    this.FunctionCode = CANOpenFunctionCode.HEARTBEAT;
                    IsHeartbeatMessage = true;
                    break;

                default:

                    this.FunctionCode = CANOpenFunctionCode.UNKNOWN;
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetMessageCommandSpecifier( byte data, CANOpenFunctionCode messageTypeCode )
        {
            // Shift binds tighter than &, so this takes bits 7 to 5 of the command byte. 0x43
            // gives (0x43 >> 5) & 0x07 = 2.
            int commandSpecifier = data >> 5 & 0x07;

            // The same three bits map differently depending on direction. A value of 1 means
            // SDOSegmentDownload for TSDO but SDOExpeditedDownload for RSDO, and 3 means
            // SDOExpeditedDownload for TSDO but SDOSegmentUpload for RSDO.
            if( CANOpenFunctionCode.TSDO == messageTypeCode )
            {
                switch( commandSpecifier )
                {
                    case 0x01:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOSegmentDownload;
                        return;

                    case 0x03:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOExpeditedDownload;
                        return;

                    case 0x02:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOExpeditedUpload;
                        return;

                    case 0x00:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOSegmentUpload;
                        return;

                    case 0x04:

                        this.CommandSpecifier = CANOpenCommandSpecifier.AbortSDOTransfer;
                        return;

                    case 0x06:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOBlockUpload;
                        return;

                    case 0x05:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOBlockDownload;
                        return;

                    default:

                        this.CommandSpecifier = CANOpenCommandSpecifier.Unknown;
                        return;
                }
            }
            else if( CANOpenFunctionCode.RSDO == messageTypeCode )
            {
                switch( commandSpecifier )
                {
                    case 0x00:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOSegmentDownload;
                        return;

                    case 0x01:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOExpeditedDownload;
                        return;

                    case 0x02:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOExpeditedUpload;
                        return;

                    case 0x03:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOSegmentUpload;
                        return;

                    case 0x04:

                        this.CommandSpecifier = CANOpenCommandSpecifier.AbortSDOTransfer;
                        return;

                    case 0x05:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOBlockUpload;
                        return;

                    case 0x06:

                        this.CommandSpecifier = CANOpenCommandSpecifier.SDOBlockDownload;
                        return;

                    default:

                        this.CommandSpecifier = CANOpenCommandSpecifier.Unknown;
                        return;
                }
            }
        }
    }
}
