namespace SelviTia.Interfaces
{
    /// <summary>
    /// This enum defines the state of the module as it pertains
    /// to its position in the reflash process.
    /// </summary>
    public enum ModuleOperatingMode
    {
        /// <summary>
        /// Mode is not known.  Library must reset the module to determine the mode.
        /// </summary>
        UNKNOWN,

        /// <summary>
        /// Standard, unmodified operating mode.  Normal operating mode/runtime mode.
        /// </summary>
        APPLICATION,

        /// <summary>
        /// Module running software responsible for reflashing modules in the 
        /// proper reflash protocol.
        /// </summary>
        SOFTBOOT,

        /// <summary>
        /// Module running the program responsible for getting the switch between
        /// hardboot and application mode.
        /// </summary>
        HARDBOOT,

        /// <summary>
        /// Application is running, but we don't recognize it.
        /// </summary>
        UNKNOWN_APPLICATION
    }
}
