namespace CommServices.Services
{
    /// <summary>
    /// CustomConfiguration carries the settings that belong to only one communication type.
    /// </summary>
    public enum CommsConfigurationType
    {
        ConnectionConfiguration,

        SecurityConfiguration,

        CustomConfiguration,

        Controller,

        J1939,

        Language,

        RPCConfig,

        SecurityAccess,

        SECURITY_DIAG,

        // Standard is the name under which the factory hands the connection configuration.
        Standard = ConnectionConfiguration
    }
}
