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
        public static readonly string FCCSYSTEM = "\"FCCSYSTEM\"";

        /// <summary>
        /// The FCC
        /// </summary>
        public static readonly string FCC = "\"FCC\"";

        /// <summary>
        /// The FCCINFO
        /// </summary>
        public static readonly string FCCINFO = "\"FCC_INFO\"";

        /// <summary>
        /// The FCCSSA
        /// </summary>
        public static readonly string FCCSSA = "\"FCC_SSA\"";

        /// <summary>
        /// The FCCSSB
        /// </summary>
        public static readonly string FCCSSB = "\"FCC_SSB\"";

        #region SSA Status
        /// <summary>
        /// The SSA
        /// </summary>
        public static readonly string SSA = "\"SSA\"";

        /// <summary>
        /// The SSAF CPMA1
        /// </summary>
        public static readonly string SSAFCPMA1 = "\"FCC_SSA_FCPM_A1\"";

        /// <summary>
        /// The SSAF CPMA1 status
        /// </summary>
        public static readonly string SSAFCPMA1STATUS = "\"FCC_SSA_FCPM_A1_STATUS\"";

        /// <summary>
        /// The SSAF CPMA2
        /// </summary>
        public static readonly string SSAFCPMA2 = "\"FCC_SSA_FCPM_A2\"";

        /// <summary>
        /// The SSAF CPMA2 status
        /// </summary>
        public static readonly string SSAFCPMA2STATUS = "\"FCC_SSA_FCPM_A2_STATUS\"";

        /// <summary>
        /// The SSAF CPMA3
        /// </summary>
        public static readonly string SSAFCPMA3 = "\"FCC_SSA_FCPM_A3\"";

        /// <summary>
        /// The SSAF CPMA3 status
        /// </summary>
        public static readonly string SSAFCPMA3STATUS = "\"FCC_SSA_FCPM_A3_STATUS\"";


        /// <summary>
        /// The SSB
        /// </summary>
        public static readonly string SSB = "\"SSB\"";

        /// <summary>
        /// The SSBF CPMB1
        /// </summary>
        public static readonly string SSBFCPMB1 = "\"FCC_SSB_FCPM_B1\"";

        /// <summary>
        /// The SSBF CPMB1 status
        /// </summary>
        public static readonly string SSBFCPMB1STATUS = "\"FCC_SSB_FCPM_B1_STATUS\"";

        /// <summary>
        /// The SSBF CPMB2
        /// </summary>
        public static readonly string SSBFCPMB2 = "\"FCC_SSB_FCPM_B2\"";

        /// <summary>
        /// The SSBF CPMB2 status
        /// </summary>
        public static readonly string SSBFCPMB2STATUS = "\"FCC_SSB_FCPM_B2_STATUS\"";

        /// <summary>
        /// The SSBF CPMB3
        /// </summary>
        public static readonly string SSBFCPMB3 = "\"FCC_SSB_FCPM_B3\"";

        /// <summary>
        /// The SSBF CPMB3 status
        /// </summary>
        public static readonly string SSBFCPMB3STATUS = "\"FCC_SSB_FCPM_B3_STATUS\"";

        /// <summary>
        /// The OCB
        /// </summary>
        public static readonly string OCB = "\"OCB\"";

        /// <summary>
        /// The SSAOCB status string enable
        /// </summary>
        public static readonly string SSAOCBSTATUSSTRINGENABLE = "\"FCC_SSA_OCB_STRING_STATUS_ENABLE\"";

        /// <summary>
        /// The SSAOCB status battary enable
        /// </summary>
        public static readonly string SSAOCBSTATUSBATTARYENABLE = "\"FCC_SSA_OCB_BATTER_STATUS_ENABLE\"";

        /// <summary>
        /// The SSBOCB status string enable
        /// </summary>
        public static readonly string SSBOCBSTATUSSTRINGENABLE = "\"FCC_SSB_OCB_STRING_STATUS_ENABLE\"";

        /// <summary>
        /// The SSBOCB status battary enable
        /// </summary>
        public static readonly string SSBOCBSTATUSBATTARYENABLE = "\"FCC_SSB_OCB_BATTER_STATUS_ENABLE\"";
        #endregion

        #region A Side
        /// <summary>
        /// The EF CVM cell voatge parameters A1
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESA1 = "\"CELL_VOLTAGE_VALUES_RESP_A1\"";

        /// <summary>
        /// The EF CVM cell voltages response A1 A2 A3
        /// </summary>
        public static readonly string EFCVMCELLVOLTAGESRESPONSEA1A2A3 = "\"CELL_VOLTAGES_RESPONSE_A1_A2_A3\"";

        /// <summary>
        /// The EF CVM finger status response A1 A2 A3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSRESPONSEA1A2A3 = "\"CELL_FINGER_STATUS_RESPONSE_A1_A2_A3\"";

        /// <summary>
        /// The EFCVM finger status write A1
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEA1 = "\"CELL_FINGER_STATUS_WRITE_A1\"";

        /// <summary>
        /// The EF CVM cell voatge parameters A2
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESA2 = "\"CELL_VOLTAGE_VALUES_RESP_A2\"";

        /// <summary>
        /// The EF CVM finger status write A2
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEA2 = "\"CELL_FINGER_STATUS_WRITE_A2\"";

        /// <summary>
        /// The EF CVM cell voatge parameters A3
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESA3 = "\"CELL_VOLTAGE_VALUES_RESP_A3\"";

        /// <summary>
        /// The EFCVM finger status write A3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEA3 = "\"CELL_FINGER_STATUS_WRITE_A3\"";

        #endregion

        #region  B Side
        /// <summary>
        /// The EF CVM cell voatge parameters b1
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESB1 = "\"CELL_VOLTAGE_VALUES_RESP_B1\"";

        /// <summary>
        /// The EF CVM cell voltages response B1 B2 B3
        /// </summary>
        public static readonly string EFCVMCELLVOLTAGESRESPONSEB1B2B3 = "\"CELL_VOLTAGES_RESPONSE_B1_B2_B3\"";

        /// <summary>
        /// The EF CVM finger status response B1 B2 B3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSRESPONSEB1B2B3 = "\"CELL_FINGER_STATUS_RESPONSE_B1_B2_B3\"";

        /// <summary>
        /// The EFCVM finger status write B1
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEB1 = "\"CELL_FINGER_STATUS_WRITE_B1\"";

        /// <summary>
        /// The EF CVM cell voatge parameters b2
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESB2 = "\"CELL_VOLTAGE_VALUES_RESP_B2\"";

        /// <summary>
        /// The EFCVM finger status write B2
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEB2 = "\"CELL_FINGER_STATUS_WRITE_B2\"";

        /// <summary>
        /// The EF CVM cell voatge parameters b3
        /// </summary>
        public static readonly string EFCVMCELLVOTAGEVALUESB3= "\"CELL_VOLTAGE_VALUES_RESP_B3\"";

        /// <summary>
        /// The EFCVM finger status write B3
        /// </summary>
        public static readonly string EFCVMFINGERSTATUSWRITEB3 = "\"CELL_FINGER_STATUS_WRITE_B3\"";
        #endregion
    }
}
