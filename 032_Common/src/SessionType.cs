namespace Common
{
    /// <summary>
    /// Unknown is zero. Programming and Diagnostic take 2 and 3 implicitly.
    /// </summary>
    public enum SessionType
    {
        Unknown,

        Default = 1,

        Programming,

        Diagnostic,
        
        /// <summary>
        /// This session referred as “Extended Diagnostic Session” in  SA3792(revision 12) & SA3796 (Revision 12)
        /// This session supports diagnostic functionality in extended range of 0x83 from 0x81 to 0xFF 
        /// </summary>
        ExtendedDiagnosticSession = 0x83,

        // Other names the parts use for these values.
        Extended = ExtendedDiagnosticSession, ExtendedDiagnostic = ExtendedDiagnosticSession,
        EXTENDED_DIAGNOSTIC_SESSION = ExtendedDiagnosticSession, PROGRAMMING_SESSION = Programming, DEFAULT_SESSION = Default,
        EXTDIAGNOSTICSESSION = ExtendedDiagnosticSession, ExtendedSession = ExtendedDiagnosticSession, kExtended = ExtendedDiagnosticSession,
        ProgrammingSession = Programming, REPROGRAMMING_SESSION = Programming, ECU_PROGRAMMING_SESSION = Programming,
        Default_Session = Default, FixedNormalSession = Default, TYPE3 = Diagnostic,
        FBL = Programming, NotConfigured = Unknown, DT = Default
    }
}
