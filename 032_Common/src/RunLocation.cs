namespace Common
{
    // Define the Enum for RunLocation
    public enum RunLocation
    {
        /// <summary>
        /// Unknown is zero, so an unset value reads as Unknown.
        /// </summary>
        Unknown,
        Boot,
        Application,

        // Other names the parts use for these values.
        BootLoader = Boot, Bootloader = Boot, BOOTLOADER = Boot, BOOT = Boot
    }
}
