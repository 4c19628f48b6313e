/*
 * Adapts speed ECU calibration for GTIS5 targets: a calibration zip is unpacked through the
 * calibration file decrypter and its contents are kept only when they include both a .rom file and
 * a .pkg file. ExtractCalibration returns that filtered list. CheckCalibrationCompatibility first
 * builds the zip path from three entries of its parameter dictionary and extracts the same
 * artifacts. It then reads package identifiers from them, adds three target values to that same
 * dictionary and hands it to the data service, which decides compatibility. The decrypter and data
 * service come from the base class, so the decrypter must be a SpeedCalibrationFileDecrypter and
 * the data service an IEcuCalibrationDataService for these paths to give a real result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using EltaNia.Services;
using EltaNia.Services.ECUCalibration;

using Applications.Core;

using BaseServices.Services;
using BaseServices.Services.ECUCalibration;

using Common;
using Common.Models;

using FlashPackages;

using GTIS5Services.Services.ECUFlashing.ECUFlashServices;

using MetadataServices.Metadata;
using MetadataServices.Services;

using SecurityServices;

namespace Generic2
{
    /// <summary>
    /// Provides functionality to interact with the GTIS5 specific Speed ECU calibration feature.
    /// </summary>
    [SuppressMessage(
        category: "Microsoft.Maintainability",
        checkId: "CA1506:AvoidExcessiveClassCoupling",
        Justification = "The class inherits from BaseSpeedCalibService which is not to be modified.")]

    internal class GTIS5SpeedCalibrationService : ZenvivanSpeedEcuCalibrationService
    {
        /// <summary>The feature id this service is asked for by.</summary>
        public const string MODULEID = EltaNia.Models.Constants.Features.EcuCalibrationService;

        /// <summary>
        /// Class name written into every log entry of this class; it is set once in the
        /// constructor.
        /// </summary>
        private string _className;

        #region Constructor

        /// <summary>
        /// Inline constructor.
        /// </summary>
        /// <param name="workingDirectory">The working directory for this service.</param>
        /// <param name="dataService">Data service instance.</param>
        /// <param name="metadataService">Metadata service instance.</param>
        /// <param name="webServiceWrapper">Web service wrapper.</param>
        /// <param name="calFileDecrypter">Calibration file decrypter service.</param>
        /// <param name="authCredentialsService">The authentication service.</param>
        public GTIS5SpeedCalibrationService(string workingDirectory,
            IDataService dataService,
            IMetadataService metadataService,
            WebServiceWrapper webServiceWrapper = null,
            ICalFileDecrypter calFileDecrypter = null,
            IAppSecurityMetadataService authCredentialsService = null)
            : base(workingDirectory,
                  dataService,
                  metadataService,
                  webServiceWrapper,
                  calFileDecrypter,
                  authCredentialsService)
        {
            _className = nameof(GTIS5SpeedCalibrationService);
        }
        #endregion

        #region Extract Calibration

        /// <summary>
        /// Extracts the decrypted ECU calibration file.
        /// </summary>
        /// <param name="authToken">Authentication Token instance.</param>
        /// <param name="calibrationFilePath">Decrypted calibration file path.</param>
        /// <param name="outputFolderPath">Path of the folder to unzip the decrypted returnedcalibration file to.</param>
        /// <returns>A list of strings.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "Microsoft.Reliability",
                                                         checkId: "CA2000:DisposeObjectsBeforeLosingScope",
                                                         Justification = "MemoryStream() gets disposed when the calling method finsishes using it.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Common.MsgLogger.WriteLine(AppEventId,System.String,System.String,System.String,System.String,System.String,Common.Models.Argument[],Common.Models.ReturnValue,System.Exception)", Justification = "Method is not full implemented yet")]
        public override List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath)
        {
            string methodName = nameof(ExtractCalibration);

            // The argument list is only built when flow logging is enabled, but the exit entry
            // below is written whether or not that check passes.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                // The token itself is not logged: a non-null token appears as the placeholder text
                // and a null token as null.
                List<Argument> arguments = new List<Argument>
                {
                    new Argument() { Name = "authToken", Value = authToken == null ? null : "[hidden]", Type = typeof(AuthToken).FullName },
                    new Argument() { Name = "calibrationFilePath", Value = calibrationFilePath, Type = typeof(string).FullName },
                    new Argument() { Name = "outputFolderPath", Value = outputFolderPath, Type = typeof(string).FullName },
                };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }
            // The returned list is exactly what ExtractGTIS5SpecificArtifacts produces, so it is
            // empty when the file is missing, extraction throws, or the zip lacks a .rom or a .pkg
            // file.
            List < string > returnedcalibration = ExtractGTIS5SpecificArtifacts(calibrationFilePath);
            MsgLogger.Instance.WriteLine(
                       AppEventId.MethodExit,
                       className: _className,
                       methodName: methodName,
                       returnValue: new ReturnValue() { Type = typeof(string).FullName, Value = returnedcalibration },
                       message: string.Empty,
                       exception: null);

            return returnedcalibration;
        }

        /// <summary>
        /// Extracts required artifacts from Calibration to update the Target ECU.<br/>
        /// The calibration zip file is extracted and the cal and app files are collected.
        /// If either of them is missing, no files are returned.
        /// </summary>
        /// <param name="calibrationFilePath">Path of the Calibration file i.e. .zip</param>
        /// <returns>List of paths of the extracted files.</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage(category: "Microsoft.Reliability",
                                                         checkId: "CA2000:DisposeObjectsBeforeLosingScope",
                                                         Justification = "MemoryStream() gets disposed when the calling method finsishes using it.")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Common.MsgLogger.WriteLine(AppEventId,System.String,System.String,System.String,System.String,System.String,Common.Models.Argument[],Common.Models.ReturnValue,System.Exception)", Justification = "Method is not full implemented yet")]
        internal List<string> ExtractGTIS5SpecificArtifacts(string calibrationFilePath)
        {
            // The only return is at the end and exceptions are caught, so callers receive this
            // list and never null.
            List<string> extractedFiles = new List<string>();
            string methodName = nameof(ExtractGTIS5SpecificArtifacts);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument(){Name="calibrationFilePath", Value= calibrationFilePath, Type = typeof(string).FullName},
                };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }

            // A path that does not exist skips extraction entirely, and the empty list is returned
            // after the exit log entry.
            try
            {
                //extracts only the app and cal files.
                if (File.Exists(calibrationFilePath))
                {
                    // The base decrypter is cast to SpeedCalibrationFileDecrypter to reach
                    // ExtractZipFile; any other decrypter type throws InvalidCastException, which
                    // the catch below logs, and the list stays empty.
                    var unzippedFiles = ((SpeedCalibrationFileDecrypter)CalFileDecrypter).ExtractZipFile(zipFilePath: calibrationFilePath);
                    // A null or empty list from the unzip step leaves the result empty without
                    // checking any file names.
                    if (null != unzippedFiles && 0 < unzippedFiles.Count)
                    {
                        bool calFileFound = false;
                        bool appfileFound = false;
                        foreach (var unzippedFile in unzippedFiles)
                        {
                            // Matching ignores case, so "cal.ROM" and "cal.rom" both count, and
                            // every matching file is kept rather than only the first.
                            if (unzippedFile.EndsWith(value: ".rom", comparisonType: StringComparison.InvariantCultureIgnoreCase))
                            {
                                calFileFound = true;
                                extractedFiles.Add(item: unzippedFile);
                            }
                            else if (unzippedFile.EndsWith(value: ".pkg", comparisonType: StringComparison.InvariantCultureIgnoreCase))
                            {
                                appfileFound = true;
                                extractedFiles.Add(item: unzippedFile);
                            }
                        }

                        //clear files extracted from zip if app and cal are note found
                        if (!(appfileFound & calFileFound))
                        {
                            // Both flags must be set, otherwise nothing is returned. Example: a
                            // zip yielding x.rom, y.pkg and notes.txt returns x.rom and y.pkg in
                            // unzip order. A zip yielding only x.rom returns an empty list because
                            // no .pkg was seen.
                            extractedFiles.Clear();
                        }
                    }
                }
                // Written only when no exception occurred; the catch writes an exception entry
                // instead of an exit entry.
                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodExit,
                    className: _className,
                    methodName: methodName,
                    returnValue: new ReturnValue() { Type = typeof(string).FullName, Value = extractedFiles },
                    message: string.Empty,
                    exception: null);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(
                    AppEventId.Exception,
                    className: _className,
                    methodName: methodName,
                    message: "Exception at extracting getxftandxfl artifacts",
                    exception: e);
            }

            return extractedFiles;
        }
        #endregion

        #region Check Calibration Compatibility

        /// <summary>
        /// Checks whether the calibration artifacts are compatible with the machine.
        /// The artifacts are extracted, the package identifiers are read and passed
        /// to the data service, which performs the compatibility check.
        /// </summary>      
        /// <param name="compatibilityCheckParameters">Parameters needed for the calibration compatibility check.</param>
        /// <returns>A Calibration Compatibility check result record.</returns>
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Common.MsgLogger.WriteLine(AppEventId,System.String,System.String,System.String,System.String,System.String,Common.Models.Argument[],Common.Models.ReturnValue,System.Exception)", Justification = "Method is not full implemented yet")]
        [SuppressMessage(category: "Microsoft.Reliability",
                       checkId: "CA2000:DisposeObjectsBeforeLosingScope",
                       Justification = "These are actually disposed of, but the compiler/CA does not pick this up")]
        public override ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string methodName = nameof(CheckCalibrationCompatibility);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                List<Argument> arguments = new List<Argument>
            {
                    new Argument(){Name="CompatibilityCheckParameters", Value= compatibilityCheckParameters, Type = typeof(Dictionary<string, string>).FullName},

            };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }

            // Stays null when the package cannot be read, an identifier is missing or the
            // artifacts name does not match. In those cases null is returned rather than the
            // error-code result.
            CalibrationCompatibilityCheckResultOM compatibilityCheckResult = null;

            bool appCalFilesExtracted = false;
            List<string> artifacts = null;
            // TryGetValue sets these to null when a key is missing, but the condition below then
            // fails before any of them is used to build a path.
            string workingDirectory = string.Empty;
            string calibrationSourceFolder = string.Empty;
            string calibrationFile = string.Empty;

            // All three keys must be present and the file name non-empty; otherwise no extraction
            // is attempted and the error branch below is taken.
            if (null != compatibilityCheckParameters &&
                compatibilityCheckParameters.TryGetValue("pathOfCalibFile", out workingDirectory) &&
                compatibilityCheckParameters.TryGetValue("calibrationSourceFolder", out calibrationSourceFolder) &&
                compatibilityCheckParameters.TryGetValue("calibrationFile", out calibrationFile) &&
                !string.IsNullOrEmpty(calibrationFile))
            {
                // Example: "work", "src" and "Cal.ZIP" give "work\src\cal.zip". Only the file name
                // is lower-cased, and the separator is always a backslash.
                string calibFilePath = workingDirectory + @"\" + calibrationSourceFolder + @"\" + calibrationFile.ToLower();
                if (File.Exists(calibFilePath))
                {
                    artifacts = ExtractGTIS5SpecificArtifacts(calibFilePath);
                }
                // An empty list from extraction means the zip lacked a .rom or a .pkg file, which
                // is treated the same as a missing file.
                appCalFilesExtracted = null != artifacts && 0 < artifacts.Count;
            }

            // Call into the data service to see if the artifacts are compatible.
            IEcuCalibrationDataService ecuCalDataService = _dataService as IEcuCalibrationDataService;

            // A data service that does not implement IEcuCalibrationDataService also leads to the
            // error result, even when extraction succeeded.
            if (appCalFilesExtracted && null != ecuCalDataService)
            {
                // Get the folder of the artifacts.
                string folder = Path.GetDirectoryName(path: artifacts[0]);
                // The directory of the first extracted artifact serves as the package folder. The
                // as cast gives null when the reader returns anything other than
                // GTIS5FlashPackageData.
                GTIS5FlashPackageData p = new OdxFlashPackageReader(artifacts, "Cali", folder).ReadPackage() as GTIS5FlashPackageData;
                string variantId, minSoftwareVersion, minHardwareVersion;
                string firmwareVersion, artifactsFilename;
                // All five identifiers must exist. The Artifacts identifier must also equal the
                // requested file name exactly, case included, as given in the parameters rather
                // than the lower-cased form used for the path.
                if (p != null
                    && p.Identifiers.TryGetValue(key: "Varient_ID", value: out variantId)
                    && p.Identifiers.TryGetValue(key: "Min_Soft_Ver", value: out minSoftwareVersion)
                    && p.Identifiers.TryGetValue(key: "Min_HardWare_Ver", value: out minHardwareVersion)
                    && p.Identifiers.TryGetValue(key: "Firmware_Version", value: out firmwareVersion)
                    && p.Identifiers.TryGetValue(key: "Artifacts", value: out artifactsFilename)
                    && calibrationFile.Equals(value: artifactsFilename))
                {
                    // These entries are added to the caller's own dictionary, so the caller sees
                    // them afterwards. Dictionary.Add throws if a key is already present, and that
                    // exception is not caught in this method.
                    compatibilityCheckParameters.Add(key: "TargetCalibartifactsGwjID", value: firmwareVersion);
                    compatibilityCheckParameters.Add(key: "TargetVariant", value: variantId);
                    compatibilityCheckParameters.Add(key: "TargetMinSWVersion", value: minSoftwareVersion);

                    // The data service makes the compatibility decision. A result of any other
                    // ICalibrationCompatibilityCheckResultOM implementation becomes null through
                    // the as cast.
                    compatibilityCheckResult = ecuCalDataService.CheckCalibrationCompatibility(compatibilityCheckParameters: compatibilityCheckParameters) as CalibrationCompatibilityCheckResultOM;
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(
                        AppEventId.NotifyError,
                        className: _className,
                        methodName: methodName,
                        message: "InvalidArguments in the check.",
                        exception: null);

                // A fixed error code for missing parameters, unusable artifacts or an unsuitable
                // data service; unlike the null outcome, this gives callers an object to inspect.
                compatibilityCheckResult = new CalibrationCompatibilityCheckResultOM { ErrorCode = 33624334 };
            }

            // Logged at info level even when the result is null, in which case the interpolated
            // message shows empty brackets.
            MsgLogger.Instance.WriteLine(
                        AppEventId.NotifyInfo,
                        className: _className,
                        methodName: methodName,
                        message: $"CheckCalibration result: [{compatibilityCheckResult}]",
                        exception: null);

            MsgLogger.Instance.WriteLine(
                        AppEventId.MethodExit,
                        className: _className,
                        methodName: methodName,
                        returnValue: new ReturnValue { Type = typeof(ICalibrationCompatibilityCheckResultOM).FullName, Value = compatibilityCheckResult },
                        message: string.Empty,
                        exception: null);

            return compatibilityCheckResult;
        }
        #endregion
    }
}
