namespace CommServices.Services.Comms
{
    /// <summary>
    /// Enumeration of the type of VCI drivers we have.
    /// </summary>
    public enum VCIDriverType
    {
        /// <summary>
        /// Default member; the spelling is used as it stands and must match any existing references
        /// to it.
        /// </summary>
        UNKNOW,
        RP1210C,
        PassThru = RP1210C
    }
}
