namespace FendeDex.Models
{
    /// <summary>
    /// Static constants for GALROTEC db command
    /// </summary>
    public static class GalrotecDBConstants
    {
        /// <summary>
        /// The database name
        /// </summary>
        public static readonly string DBName = "GALROTEC";


        /// <summary>
        /// The FCCSYSTEM
        /// </summary>
        public static readonly string FCCSYSTEM = "FCCSYSTEM";

        /// <summary>
        /// The FCC
        /// </summary>
        public static readonly string FCC = "FCC";

        /// <summary>
        /// The FCCINFO
        /// </summary>
        public static readonly string FCCINFO = "FCCINFO";

        /// <summary>
        /// The FCCSSA
        /// </summary>
        public static readonly string FCCSSA = "FCCSSA";

        /// <summary>
        /// The FCCSSB
        /// </summary>
        public static readonly string FCCSSB = "FCCSSB";

        #region SSA Status
        /// <summary>
        /// The SSA
        /// </summary>
        public static readonly string SSA = "SSA";

        /// <summary>
        /// The SSAF CPMA1
        /// </summary>
        public static readonly string SSAFCPMA1 = "SSAFCPMA1";

        /// <summary>
        /// The SSAF CPMA1 status
        /// </summary>
        public static readonly string SSAFCPMA1STATUS = "SSAFCPMA1STATUS";

        /// <summary>
        /// The SSAF CPMA2
        /// </summary>
        public static readonly string SSAFCPMA2 = "SSAFCPMA2";

        /// <summary>
        /// The SSAF CPMA2 status
        /// </summary>
        public static readonly string SSAFCPMA2STATUS = "SSAFCPMA2STATUS";

        /// <summary>
        /// The SSAF CPMA3
        /// </summary>
        public static readonly string SSAFCPMA3 = "SSAFCPMA3";

        /// <summary>
        /// The SSAF CPMA3 status
        /// </summary>
        public static readonly string SSAFCPMA3STATUS = "SSAFCPMA3STATUS";


        /// <summary>
        /// The SSB
        /// </summary>
        public static readonly string SSB = "SSB";

        /// <summary>
        /// The SSBF CPMB1
        /// </summary>
        public static readonly string SSBFCPMB1 = "SSBFCPMB1";

        /// <summary>
        /// The SSBF CPMB1 status
        /// </summary>
        public static readonly string SSBFCPMB1STATUS = "SSBFCPMB1STATUS";

        /// <summary>
        /// The SSBF CPMB2
        /// </summary>
        public static readonly string SSBFCPMB2 = "SSBFCPMB2";

        /// <summary>
        /// The SSBF CPMB2 status
        /// </summary>
        public static readonly string SSBFCPMB2STATUS = "SSBFCPMB2STATUS";

        /// <summary>
        /// The SSBF CPMB3
        /// </summary>
        public static readonly string SSBFCPMB3 = "SSBFCPMB3";

        /// <summary>
        /// The SSBF CPMB3 status
        /// </summary>
        public static readonly string SSBFCPMB3STATUS = "SSBFCPMB3STATUS";

        /// <summary>
        /// The OCB
        /// </summary>
        public static readonly string OCB = "OCB";

        /// <summary>
        /// The SSAOCB status string enable
        /// </summary>
        public static readonly string SSAOCBSTATUSSTRINGENABLE = "SSAOCBSTATUSSTRINGENABLE";

        /// <summary>
        /// The SSAOCB status battary enable
        /// </summary>
        public static readonly string SSAOCBSTATUSBATTARYENABLE = "SSAOCBSTATUSBATTARYENABLE";

        /// <summary>
        /// The SSBOCB status string enable
        /// </summary>
        public static readonly string SSBOCBSTATUSSTRINGENABLE = "SSBOCBSTATUSSTRINGENABLE";

        /// <summary>
        /// The SSBOCB status battary enable
        /// </summary>
        public static readonly string SSBOCBSTATUSBATTARYENABLE = "SSBOCBSTATUSBATTARYENABLE";
        #endregion

        #region A Side
        /// <summary>
        /// The EF CVM cell voatge parameters A1
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESA1 = "EFCVMCELLVOTAGEVALUESA1";

        /// <summary>
        /// The EF CVM cell voltages response A1 A2 A3
        /// </summary>
        public static readonly string EFCVMCELLVOLTAGESRESPONSEA1A2A3 = "EFCVMCELLVOLTAGESRESPONSEA1A2A3";

        /// <summary>
        /// The EF CVM finger status response A1 A2 A3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSRESPONSEA1A2A3 = "EFCVMFINGERSTATUSRESPONSEA1A2A3";

        /// <summary>
        /// The EFCVM finger status write A1
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEA1 = "EFCVMFINGERSTATUSWRITEA1";

        /// <summary>
        /// The EF CVM cell voatge parameters A2
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESA2 = "EFCVMCELLVOTAGEVALUESA2";

        /// <summary>
        /// The EF CVM finger status write A2
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEA2 = "EFCVMFINGERSTATUSWRITEA2";

        /// <summary>
        /// The EF CVM cell voatge parameters A3
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESA3 = "EFCVMCELLVOTAGEVALUESA3";

        /// <summary>
        /// The EFCVM finger status write A3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEA3 = "EFCVMFINGERSTATUSWRITEA3";

        #endregion

        #region  B Side
        /// <summary>
        /// The EF CVM cell voatge parameters b1
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESB1 = "EFCVMCELLVOTAGEVALUESB1";

        /// <summary>
        /// The EF CVM cell voltages response B1 B2 B3
        /// </summary>
        public static readonly string EFCVMCELLVOLTAGESRESPONSEB1B2B3 = "EFCVMCELLVOLTAGESRESPONSEB1B2B3";

        /// <summary>
        /// The EF CVM finger status response B1 B2 B3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSRESPONSEB1B2B3 = "EFCVMFINGERSTATUSRESPONSEB1B2B3";

        /// <summary>
        /// The EFCVM finger status write B1
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEB1 = "EFCVMFINGERSTATUSWRITEB1";

        /// <summary>
        /// The EF CVM cell voatge parameters b2
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESB2 = "EFCVMCELLVOTAGEVALUESB2";

        /// <summary>
        /// The EFCVM finger status write B2
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEB2 = "EFCVMFINGERSTATUSWRITEB2";

        /// <summary>
        /// The EF CVM cell voatge parameters b3
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESB3= "EFCVMCELLVOTAGEVALUESB3";

        /// <summary>
        /// The EFCVM finger status write B3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEB3 = "EFCVMFINGERSTATUSWRITEB3";
        #endregion
    }
}
