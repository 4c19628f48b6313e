namespace CommServices.Services.Comms
{
    /// <summary>
    /// UNKNOWN comes first, so it is the default value.
    /// </summary>
    public enum CommType
    {
        UNKNOWN,
        PhysicalLink,
        SIM,
        Remote,
        Image,
        J2534,
        RP1210,
        DOIP,
        AENET5_0,
        CAN,
        CAN_FD,
        CAN_FD_BRS,
        Direct,
        Ethernet,
        GATEWAY,
        ISIMULATE,
        Invalid,
        IsoBlue,
        J1708,
        J1939,
        J1939_RP1210,
        MULTIECUS,
        NULL,
        Nato,
        OTA,
        SimDiag,
        Speed,
        UDS,
        VIRTUAL,
        VOCOM,
        WiFi,
        ZenvivanOiU,
        DoIP = DOIP,
        Sim = SIM,
        // The names for the simulator of demo mode (the connection screen's, the status bar's).
        Simulation = SIM,
        Simulator = SIM,
        // The names for a saved image connected as a simulated controller (the work-order screen
        // connects it as Simulated; the status bar and the work orders read the others).
        FileSimulator = Image,
        Simulated = Image,
        VECOMDL = Image,
        // The names for the live link over the adapter (the screens', the work orders'), which the
        // comm factory serves as CAN.
        Actual = CAN,
        CAN20A = CAN,
        DATALINK = CAN,
        USB = CAN
    }
}
