namespace CommServices.Services.Comms
{
    /// <summary>
    /// UNKNOWN comes first, so it is the default value.
    /// </summary>
    public enum CommType
    {
        UNKNOWN,
        PhysicalLink,
        SIM,
        Remote,
        Image
    }
}
