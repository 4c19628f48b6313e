// Stand-in for the PCAN-Basic device API (Peak.Can.Basic), which no registry serves: only the frame-type flags that the Galrotec family names; its frames go out through the adapter channel of CommServices, so no device function is called.
namespace Peak.Can.Basic
{
    /// <summary>Type flags of a CAN frame as the device API numbers them.</summary>
    public enum TPCANMessageType : byte
    {
        PCAN_MESSAGE_STANDARD = 0x00,
        PCAN_MESSAGE_RTR = 0x01,
    }
}
