namespace Common
{
    /// <summary>
    /// None is minus one, so default(SecurityDomain) is Universal rather than None.
    /// </summary>
    public enum SecurityDomain
    {
        None = -1,

        Universal = 0,

        Master = 1,

        OEM = 2,

        /// <summary>
        /// Adjustment and Reset take the values three and four implicitly. The value five is unused
        /// before OEM_PASSWORD_2.
        /// </summary>
        Adjustment,

        Reset,
        OEM_PASSWORD_2 = 6,
        /// <summary>
        /// Counts on from six, so these take seven to ten and NON_RESETTABLE_PASSWORD_3 takes
        /// eleven.
        /// </summary>
        GHG_IDLE_SHUTDOWN_PASSWORD,
        GHG_VEHICLE_SPEED_LIMITER_PASSWORD,
        GHG_POWERTRAIN_PASSWORD,
        GHG_LOW_IDLE_PASSWORD,
        NON_RESETTABLE_PASSWORD_3,
        // The MLS password domains of ZenvivanUDSDataService: the unit numbers the first three as the settings panel's
        // Master, Adjustment and Reset domains (its password levels).
        Vehicle = Master, Controller = Adjustment, Service = Reset, Torlalor = NON_RESETTABLE_PASSWORD_3 + 1, Dorvodor,
        // The TELMERIO MLS password domains, numbered as the settings panel's domains.
        BA_YOPE = Master, TECHNICIAN_PRIVILEGED = Adjustment, FACTORY = Reset, TECHNICIAN = OEM, PASSENGER = Dorvodor + 1,
        // The access the TELMERIO services check, by the MLS domain that grants it.
        Control = Controller, MainBoard = Vehicle, HallOP = Controller, ECUFlashing = Controller, ODX = Service, ODXST3 = Service, TestData = Service,
        Tool = PASSENGER + 1,
        NONE = None, Undefined = None
    }
}
