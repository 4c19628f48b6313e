/*
 * Holds assembly-internal string constants, grouped under VCCUConstants.SFs.
 */
namespace VCCUServices.Models
{
    internal static class VCCUConstants
    {
        internal static class SFs
        {
            public const string CCU_Certification_Injection = "SF_CCU_Certification_Injection";

            /// <summary>
            /// A verbatim string, so each backslash is a literal path separator rather than an
            /// escape.
            /// </summary>
            public const string ApplicationData_TempFolderPath = @"TorlalorServiceDiagnostics\Metadata\TempFolder";

            public const string CsrCertificateFileName = "GeneratedCertificate.hex";
        }
    }
}
