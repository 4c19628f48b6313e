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
        TESTCELL,
        Vehicle,
        Manufacturing,
        // Where the connection check finds the unit (ConnectionService).
        TESTING_FACILITY, PHYSICAL_BENCH, UNSUPPORTED,

        // Other names the parts use for these values.
        BootLoader = Boot, Bootloader = Boot, BOOTLOADER = Boot, BOOT = Boot, ApplicationLoader = Application,
        OEM = UNSUPPORTED + 1, Cloud, Beacon = Cloud + 2, Zenvivantor,
        APPLICATION = Application, MainApp = Application, Normal = Application, BootloaderOnly = Boot, UNKNOWN = Unknown, None = Unknown,
        InVehicle = Vehicle,
        // A unit running its application, connected from this tool: what the connection dialog reports as Normal, the
        // main window's tabs read as the US-hosted tool and the work orders as a local connection.
        Local = Application, USHostedCloud = Local,
        // The tool run standalone, which the main window's tabs keep apart from USHostedCloud; no connect reports it.
        Standalone = Zenvivantor + 1
    }
}
