namespace CommServices.Services.VCIs
{
    /// <summary>
    /// How a channel takes part in connecting: the active VCI's default channel, or one of its
    /// other channels. Channels of the other VCIs have no type (null).
    /// </summary>
    public enum VCIChannelType { ACTIVE_DEFAULT_CHANNEL, ACTIVE_MULTIPLE_CHANNEL }

    /// <summary>
    /// Properties of a channel that the VCI registry sets when the active VCI changes.
    /// </summary>
    public class VCIChannelProperties
    {
        public VCIChannelType? VciChannelType { get; set; }
    }
}
