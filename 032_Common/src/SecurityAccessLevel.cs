namespace Common
{
    /// <summary>
    /// The values are explicit codes, not ordinals, so the declaration order does not matter but
    /// each value must stay unchanged.
    /// </summary>
    public enum SecurityAccessLevel
    {
        SolmezaDiagnostic = 0x01,       // Solmeza Diagnostic Security Level 
        SolmezaProgramming = 0x03,      // Solmeza Programming Security Level 
        Programming = 0x05,             // Programming Security Level
        OEM = 0x09,                     // OEM Security Level 
        CMI = 0x61,                     // Certificates Manager Interface Security Level 
        SIR = 0x41,                     // Ignition Interlock Hardware Security Level 
        RMI = 0x39,                     // Remote Memory Interface Security Level 
        EOL = 0x63,                      // EOL Security Level 
        RES_OEM = 0x65,
        /// <summary>
        /// VCCU_Diagnostic is zero, so default(SecurityAccessLevel) equals this member.
        /// </summary>
        VCCU_Diagnostic = 0x00,
        VCCU_Injection = 0x02,
        ELFA3_V3_1Programming = 0x11,
        Calibration = 0x07,
        SA_LEVEL5 = Programming, Level5 = Programming, Level17 = ELFA3_V3_1Programming,
        WriteCalibration = Calibration, Level0x61 = CMI, SADBL = CMI,
        // TELMERIO: its own function-set level, and other names of the levels above.
        TtcFuncSet = 0x0B, L9 = OEM, Unprotected = VCCU_Diagnostic, Manufacturing = EOL, Configuration = Calibration,
        Engineering = SolmezaDiagnostic,
        // BMS: its extended-session level, and the level whose key takes the production flag (own value).
        L09 = OEM, PRODUCTION = 0x13,
        // VCCU: the injection level (crypto operation 2) and the standard one.
        ApplicationLevel = VCCU_Injection, KEY_INJECTION = VCCU_Injection, STANDARD_LEVEL = VCCU_Diagnostic,
        // ZENVAZA: its engineering level and the level its flashing unlocks.
        EngineeringLevel = Engineering, Extended_Diagnostic = SolmezaProgramming,
        // CYLADOR: its diagnostic and programming levels.
        Security1 = SolmezaDiagnostic, LEVEL_3 = SolmezaProgramming,
    }
}
