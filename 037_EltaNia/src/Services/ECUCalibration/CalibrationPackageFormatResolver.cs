/*
 * Maps a product id to its calibration package format. It finds the product's entry in a
 * supported-properties list and looks that entry's format name up in a static table of filename
 * patterns. From these it builds a format info object holding the product id, the format name, a
 * derived filename and a compiled pattern. Resolve is the only method and keeps no state beyond
 * the static lookup table. A null result, logged as an error, means the product or its format was
 * not found.
 */
using EltaNia.Services.ECUCalibration.Models;
using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace EltaNia.Services.ECUCalibration
{
    /// <summary>
    /// Resolves the CalibrationFileFormat for a product from SupportedProductProperties
    /// and derives the associated filename regex and filename.
    /// </summary>
    internal class CalibrationPackageFormatResolver
    {
        static readonly string className = "CalibrationPackageFormatResolver";

        /// <summary>
        /// Returns null when productId is null or empty, when the list is null, when no entry
        /// matches, or when the entry's format has no pattern in the table; code and revision are
        /// optional and each falls back to "0".
        /// </summary>
        public static CalibrationPackageFormatInfo Resolve(string productId, List<SupportedProductProperties> supportedProductProperties,
            string code = null, string revision = null)
        {
            string methodName = nameof(Resolve);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "productId", Value = productId, Type = "String" },
                    new Argument { Name = "supportedProductProperties", Value = supportedProductProperties, Type = "List" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", className, methodName, arguments, null, null), LogLevel.Trace);
            }

            CalibrationPackageFormatInfo formatInfo = null;
            bool resolved = false;

            if (!string.IsNullOrEmpty(productId) && supportedProductProperties != null)
            {
                // Matching ignores case and takes the first matching entry, so a duplicate product
                // id later in the list is never used.
                SupportedProductProperties properties = supportedProductProperties.FirstOrDefault(
                    p => productId.Equals(p.ProductId, StringComparison.InvariantCultureIgnoreCase));

                string formatRegex;
                // A null CalibrationFileFormat would make TryGetValue throw ArgumentNullException
                // rather than fall through to the unresolved path.
                if (properties != null && filenameDictionaryFormatRegex.TryGetValue(properties.CalibrationFileFormat, out formatRegex))
                {
                    string packageCode = "0";
                    string packageRevision = "0";
                    if (!string.IsNullOrEmpty(code))
                    {
                        packageCode = code;
                    }
                    if (!string.IsNullOrEmpty(revision))
                    {
                        packageRevision = revision;
                    }

                    Regex filenameRegex = new Regex(formatRegex);
                    string filename;
                    // For example, code "AB12" with no revision gives "AB12_0" for
                    // ZIP_PKWARE_EXT_REV, and gives "AB12_P1" for any other format in the table
                    // when productId is "P1".
                    switch (properties.CalibrationFileFormat)
                    {
                        case ZIP_PKWARE_EXT_REV:
                            filename = packageCode + "_" + packageRevision;
                            break;
                        default:
                            filename = packageCode + "_" + productId;
                            break;
                    }

                    formatInfo = new CalibrationPackageFormatInfo(productId, properties.CalibrationFileFormat, filename, filenameRegex);
                    resolved = true;
                }
            }

            // The error message is written before the trace exit line, with the null result
            // attached.
            if (!resolved)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "No calibration package format could be resolved for the product.", className, methodName, null,
                    new ReturnValue { Type = methodName, Value = formatInfo }, null), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", className, methodName, null,
                new ReturnValue { Type = methodName, Value = formatInfo }, null), LogLevel.Trace);
            return formatInfo;
        }

        /// <summary>
        /// Dictionary of format filename regex
        /// </summary>
        public const string ENC_EEL_EXT_PRDID = "ENC_EEL-EXT_PRDID";

        public const string ZIP_PKWARE_EXT_REV = "ZIP_PKWARE-EXT_REV";

        /// <summary>
        /// Keys are the format names stored in CalibrationFileFormat; a format absent here cannot
        /// be resolved.
        /// </summary>
        private static Dictionary<string, string> filenameDictionaryFormatRegex = new Dictionary<string, string>
        {
            { ENC_EEL_EXT_PRDID, "^[A-Z0-9]{2}[A-Z][A-Z0-9]{8}EEL\\d{4}.?\\d{0,}\\.(?:zip|CAL)$" },
            { ZIP_PKWARE_EXT_REV, "^[A-Z0-9]{12}.?\\d{3}.?\\d{1,}\\.(?:zip|CAL)$" },
        };

        /// <summary>
        /// Name format of calibration package filename.
        /// </summary>
        private static readonly string filenameFormatRegex = ENC_EEL_EXT_PRDID;
    }
}
