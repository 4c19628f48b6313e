namespace CommServices.Services
{
    /// <summary>
    /// None is zero, and the other codes are spread over 0x1010001 to 0x101000F in no sorted order;
    /// 0x1010002 is not used by any member.
    /// </summary>
    public enum CommsErrorCode
    {
        None,

        OpenConnectionFailed = 0x1010004,

        SimulationNotSupported = 0x1010003,

        FailedToLoadCANChannel = 0x1010008,

        ConnectionRequestAborted = 0x1010006,

        InvalidController = 0x1010009,

        UnknownError = 0x1010001,

        FailedGettingVehicleSystem = 0x101000A,

        SystemMismatchError = 0x1010005,

        FailedToLoadVehicleSystem = 0x101000B,

        FailedToIdentifyTheSystem = 0x101000E,

        SystemInBootState = 0x1010007,

        SystemInBadState = 0x101000F,

        VCINotSelectedForConnection = 0x101000C,

        InvalidConnectionConfigs = 0x101000D
    }
}
