using System.Runtime.CompilerServices;


namespace CommServices.Services.VCIs
{
    /// <summary>
    /// Describes one data link channel of a device: its identifier, display name, and position in
    /// lists.
    /// </summary>
    public class DatalinkChannel
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DatalinkChannel()
        {
        }

        /// <summary>
        /// Gets or sets the device channel identifier.
        /// </summary>
        /// <value>
        /// The device channel identifier.
        /// </value>
        public string Id
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] set;
        }

        /// <summary>
        /// Gets or sets the name of the channel.
        /// </summary>
        /// <value>
        /// The name of the channel.
        /// </value>
        public string Name
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] set;
        }

        /// <summary>
        /// Gets or sets the display order.
        /// </summary>
        /// <value>
        /// The display order.
        /// </value>
        public int DisplayOrder
        {
            // Used only to order channels for display; nothing here checks that values are unique.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] set;
        }
    }
}
