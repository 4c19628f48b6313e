namespace SelviTia.Interfaces
{
    /// <summary>
    /// The reflash process is broken down into multiple stages which encompass
    /// the entire state of the reflash.  This enum represents those stages
    /// in an ordered list.
    /// </summary>
    public enum ReflashState
    {
        /// <summary>
        /// There are no reflash sessions in progress.
        /// </summary>
        NOT_SET,

        /// <summary>
        /// Performing initial (destructive) checks
        /// </summary>
        INITIALIZING,

        /// <summary>
        /// Beginning
        /// </summary>
        BEGIN,

        /// <summary>
        /// Connecting to the module.
        /// </summary>
        CONNECTING,

        /// <summary>
        /// Being reflash begins
        /// </summary>
        SOFTBOOT,

        /// <summary>
        /// Erasing the module.
        /// </summary>
        ERASING,

        /// <summary>
        /// Programming the module
        /// </summary>
        APPLICATION,

        /// <summary>
        /// Module is being verified.
        /// </summary>
        VERIFICATION,

        /// <summary>
        /// Close the library dll and return.
        /// </summary>
        SHUTTINGDOWN,

        /// <summary>
        /// The normal end of a session, after SHUTTINGDOWN. CANCELLED and ERROR are the other end
        /// states.
        /// </summary>
        FINISHED,

        /// <summary>
        /// The reflash session has been cancelled.
        /// </summary>
        CANCELLED,

        /// <summary>
        /// An error has occured, should be
        /// accompanied by a "MessageEventArgs" 
        /// event with more information.
        /// </summary>
        ERROR,

        // Names the MSCM reflash states use for these states, in its order: Idle, Connecting, PreparingToReflash,
        // Reflashing, EraseMemory, Boot, Started, Resetting, VerifyingECU; Failed and Error end it.
        Idle = NOT_SET, Connecting = CONNECTING, PreparingToReflash = INITIALIZING, Reflashing = BEGIN, EraseMemory = ERASING,
        Boot = SOFTBOOT, Started = APPLICATION, Resetting = SHUTTINGDOWN, VerifyingECU = VERIFICATION, Error = ERROR, Failed = ERROR
    }
}
