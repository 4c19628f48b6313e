using System;
using System.Runtime.CompilerServices;

using CommServices.Services.Comms;

using Diagnostics.Communications;



namespace CommServices.Services.VCIs
{
    /// <summary>
    /// Base CAN frame holding an identifier and data. Subclasses can react to identifier changes
    /// through OnIdChanged.
    /// </summary>
    public class CANMessageEx
    {
        private UInt32 id;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANMessageEx()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMessageEx"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANMessageEx( UInt32 id, byte[] data )
        {
            this.Id = id;
            this.Data = data;
            // Bit 31 of the identifier marks an extended frame, e.g. 0x80000123 is extended and
            // 0x123 is not.
            this.IsExtendedMessage = ( id & 0x80000000 ) != 0;

            // With null data the frame is not flagged as multi-frame.
            if( data != null )
            {
                // Anything over the 8 bytes of one classic CAN frame is treated as multi-frame,
                // e.g. 12 bytes gives true and 8 bytes gives false.
                this.IsMultiFrameData = data.Length > 8;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMessageEx"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="isExtendedMessage">if set to <c>true</c> [is extended message].</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANMessageEx( UInt32 id, byte[] data, bool isExtendedMessage )
        {
            this.Id = id;
            this.Data = data;
            // Here the caller's flag is used and bit 31 of the identifier is not examined.
            this.IsExtendedMessage = isExtendedMessage;

            if( data != null )
            {
                this.IsMultiFrameData = data.Length > 8;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMessageEx"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="isExtendedMessage">if set to <c>true</c> [is extended message].</param>
        /// <param name="protocol">The protocol.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANMessageEx( UInt32 id, byte[] data, bool isExtendedMessage, CANProtocol protocol )
        {
            this.Id = id;
            this.Data = data;
            this.IsExtendedMessage = isExtendedMessage;

            if( data != null )
            {
                this.IsMultiFrameData = data.Length > 8;
            }

            this.Protocol = protocol;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CANMessageEx"/> class.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="data">The data.</param>
        /// <param name="isExtendedMessage">if set to <c>true</c> [is extended message].</param>
        /// <param name="isMultiFrameData">if set to <c>true</c> [is multi frame data].</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANMessageEx( UInt32 id, byte[] data, bool isExtendedMessage, bool isMultiFrameData )
        {
            this.Id = id;
            this.Data = data;
            this.IsExtendedMessage = isExtendedMessage;
            // Both flags come from the caller and are not checked against the data length.
            this.IsMultiFrameData = isMultiFrameData;
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public UInt32 Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.id;
            }
            // Every assignment, including those in the constructors, runs OnIdChanged, so
            // overrides must cope with being called before derived fields are set.
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set
            {
                this.id = value;
                OnIdChanged();
            }
        }

        /// <summary>
        /// Gets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public byte[] Data
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is multi frame data.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is multi frame data; otherwise, <c>false</c>.
        /// </value>
        public bool IsMultiFrameData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Gets a value indicating whether this instance is extended message.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is extended message; otherwise, <c>false</c>.
        /// </value>
        public bool IsExtendedMessage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Gets the protocol.
        /// </summary>
        /// <value>
        /// The protocol.
        /// </value>
        public CANProtocol Protocol
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] protected set;
        }

        /// <summary>
        /// Called when [identifier changed].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnIdChanged()
        {
        }
    }
}
