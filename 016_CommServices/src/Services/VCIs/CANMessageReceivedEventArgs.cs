using System;
using System.Runtime.CompilerServices;



namespace CommServices.Services.VCIs
{
    /// <summary>
    /// Event data raised when a CAN frame arrives, tying the frame to the connection and channel it
    /// came in on.
    /// </summary>
    public class CANMessageReceivedEventArgs: EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CANMessageReceivedEventArgs"/> class.
        /// </summary>
        /// <param name="connectionID">The connection identifier.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="message">The message.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CANMessageReceivedEventArgs( uint connectionID, IVCIChannel channel, CANMessageEx message )
        {
            // All three values are stored as given; null channel or message is not rejected.
            this.ConnectionID = connectionID;
            this.Channel = channel;
            this.Message = message;
        }

        /// <summary>
        /// Gets the connection identifier.
        /// </summary>
        /// <value>
        /// The connection identifier.
        /// </value>
        public uint ConnectionID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// The channel the frame was received on, kept so handlers can reply on the same channel.
        /// </summary>
        public IVCIChannel Channel
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// Gets the message.
        /// </summary>
        /// <value>
        /// The message.
        /// </value>
        public CANMessageEx Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }
    }
}
