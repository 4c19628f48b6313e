namespace CommServices.Services.Comms
{
    /// <summary>
    /// Not consecutive; INACTIVE and UNKNOWN are 16-bit values, set apart from the device states 0
    /// to 127.
    /// </summary>
    public enum CANOpenDeviceState
    {
        BOOTUP = 0,
        STOPPED = 4,
        OPERATIONAL = 5,
        PRE_OPERATIONAL = 127,
        INACTIVE = 0x7FFF,
        UNKNOWN = 0xFFFF,
        // Names the other parts use.
        BootUp = BOOTUP,
        Bootup = BOOTUP,
        Stopped = STOPPED,
        Operational = OPERATIONAL,
        Unknown = UNKNOWN,
        // A node not heard from yet (BP74E's new node), the state its boot-up check reads as Unknown.
        Undefined = UNKNOWN,
        Invalid,
        TimedOut,
        Reset,
        Resetting,
        Reflashing
    }
}
