/*
 * Groups string constants into nested static classes: two folder names, keywords prefixed DT_ for
 * diagnostic tests and keywords prefixed SF_ for sequence flows. Each const value is copied into
 * the code that uses it at compile time, so changing one means rebuilding those callers.
 */
using BMSServices.Models;

namespace BMSServices.Models
{
    internal static class BMSConstants
    {
        /// <summary>
        /// Both values are bare folder names with no path separators.
        /// </summary>
        internal static class CommanConstants
        {
            public const string FolderTorlalorServiceDiagnostics = "TorlalorServiceDiagnostics";
            public const string FolderTorlalorDiagnosticsData = "TorlalorDiagnosticsData";
        }

        /// <summary>
        /// Diagnostic Test keywords
        /// </summary>
        internal static class DTs
        {
            public const string IsolationTest = "DT_Isolation_Test";
            public const string BattBalTGTVolt = "DT_Batt_Bal_TGT_Volt";
            public const string BattBalNoTGTVolt = "DT_Batt_Bal_No_TGT_Volt";
            public const string SocRecal = "DT_Soc_Recal";
            public const string HVWithstandTest = "DT_HV_Withstand_Test";
            public const string TransportMode = "DT_Transport_Mode";
            public const string ContactorOperation = "DT_Contactor_Operation";
        }

        /// <summary>
        /// Sequence Flow keywords
        /// </summary>
        internal static class SFs
        {
            /// <summary>
            /// The SF_ prefix keeps these keywords apart from the DT_ set above.
            /// </summary>
            public const string Histograms = "SF_Histograms";
            public const string SerialNumberUpdate = "SF_SerialNumberUpdate";
        }
    }
}
