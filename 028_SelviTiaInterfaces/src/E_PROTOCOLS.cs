namespace SelviTia.Interfaces
{
    /// <summary>
    /// The numbering has gaps: values 2, 4 and 5 are unused. After CANKING_PROTOCOL=6 the members
    /// count on from 7 through to RUI_PROTOCOL=10.
    /// </summary>
    public enum E_PROTOCOLS
    {
        KEY_PROTOCOL,                              /* Toolkey ready protocol */
        ERI_PROTOCOL,                              /* ERI-CIP protocol */
        MOTPROG_PROTOCOL=3,                            /* Programming protocol */
        CANKING_PROTOCOL=6,                          /* CANKING protocol */
        BLACKBOX_PROTOCOL,                         /* Blackbox protocol */
        MICROCHI_PROTOCOL,                         /* Microchip protocol */
        SMARTREMOTE_PROTOCOL,                      /* Smart Remote protocol */
        RUI_PROTOCOL,
        UNKNOWN = 255,                             /* Unknown */
        /// <summary>
        /// NUM_OF_PROTOCOLS is 256, one past UNKNOWN; it is not the number of named protocols.
        /// </summary>
        NUM_OF_PROTOCOLS = UNKNOWN + 1             /* The number of protocols we support */
    }
}
