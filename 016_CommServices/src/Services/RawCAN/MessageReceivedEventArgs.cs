namespace CommServices.Services.RawCAN
{
    /// <summary>
    /// Class for CAN bus message received event arguments.
    /// </summary>
    public class MessageReceivedEventArgs
    {
        /// <summary>
        /// Gets or sets the CAN message.
        /// </summary>
        public VCIs.CANMessageEx Message { get; set; }
    }
}
