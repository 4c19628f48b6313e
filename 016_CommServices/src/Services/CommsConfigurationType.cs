namespace CommServices.Services
{
    /// <summary>
    /// CustomConfiguration carries the settings that belong to only one communication type.
    /// </summary>
    public enum CommsConfigurationType
    {
        ConnectionConfiguration,

        SecurityConfiguration,

        CustomConfiguration
    }
}
