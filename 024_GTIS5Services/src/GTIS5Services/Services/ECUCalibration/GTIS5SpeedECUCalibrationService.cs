/*
 * Finds the ODX-F and HEX artifacts inside a GTIS5 speed calibration archive and uses them to
 * decide whether the calibration fits the ECU. ExtractCalibration and
 * CheckCalibrationCompatibility both go through ExtractGTIS5SpecificArtifacts, which unzips the
 * file with the inherited decrypter and keeps only those two kinds of file.
 * CheckCalibrationCompatibility then reads the ODX-F through GTIS5FlashPackageReader and copies
 * three of its identifiers into the caller's parameter dictionary. It hands that dictionary to the
 * data service, and the inherited helper turns the service's true/false answer into an error code.
 */
using System;
using System.Collections.Generic;
using Applications.Core;
using SecurityServices;
using BaseServices.Services;
using MetadataServices.Metadata;
using Common;
using Common.Models;
using EltaNia.Models.Metadata.ECUCalibration;
using EltaNia.Models.Metadata;
using EltaNia.Services.ECUCalibration;
using EltaNia.Services;
using System.IO;
using MetadataServices.Services;
using GTIS5Services.Services.ECUFlashing.ECUFlashServices;


namespace GTIS5Services.Services.ECUCalibration
{
    internal class GTIS5SpeedECUCalibrationService : ZenvivanSpeedEcuCalibrationService
    {
        /// <summary>
        /// Class name written into the entry, exit and error log messages of this service.
        /// </summary>
        private string _className;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workingDir"> provides the 'workingDir' information </param>
        /// <param name="dataService"> Handles the Read Write Operations </param>
        /// <param name="metadataService"> Holds the Metadata for the ECUCalibratoinService </param>
        /// <param name="webServiceWrapper">the Web Service Wrapper</param>
        /// <param name="calFileDecrypter">A calibration file decrypter</param>
        public GTIS5SpeedECUCalibrationService(string workingDir, IDataService dataService, IMetadataService metadataService,
            WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, IAppSecurityMetadataService appSecurityMetadataService = null) 
            : base(workingDir, dataService, metadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService)
        {
            _className = "GTIS5SpeedECUCalibrationService";
        }

        /// <inheritdoc/>
        public override List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath)
        {
            string methodName = "ExtractCalibration";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "authToken", Value = authToken, Type = typeof(AuthToken).Name });
                arguments.Add(new Argument() { Name = "calibrationFilePath", Value = calibrationFilePath, Type = "string" });
                arguments.Add(new Argument() { Name = "outputFolderPath", Value = outputFolderPath, Type = "string" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, arguments), LogLevel.DEBUG);
            }

            // outputFolderPath is not passed on and only appears in the debug log; the result is
            // the filtered list of paths that ExtractZipFile returned, and it is empty when the
            // archive is missing or lacks either kind of file.
            List<string> gtis5specificFilePaths = ExtractGTIS5SpecificArtifacts(calibrationFilePath);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, null,
                new ReturnValue() { Type = "List<string>", Value = gtis5specificFilePaths, }), LogLevel.DEBUG);

            return gtis5specificFilePaths;
        }

        /// <summary>
        /// Returns the .odx-f and .hex paths from the unzipped calibration file, and an empty list
        /// unless the archive yields at least one of each; errors are logged and not rethrown.
        /// </summary>
        internal List<string> ExtractGTIS5SpecificArtifacts(string calibrationFilePath)
        {
            List<string> gtis5specificFilePaths = new List<string>();
            string methodName = "ExtractGTIS5SpecificArtifacts";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "calibrationFilePath", Value = calibrationFilePath, Type = "string" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, arguments), LogLevel.DEBUG);
            }

            try
            {
                // A missing file is not an error here; the empty list is returned without any
                // extraction.
                if (File.Exists(calibrationFilePath))
                {
                    // The inherited decrypter must be a SpeedCalibrationFileDecrypter; any other
                    // type makes this cast throw, and a null decrypter fails on the call, both
                    // ending in the catch below.
                    List<string> artifactFiles = ((SpeedCalibrationFileDecrypter)CalFileDecrypter).ExtractZipFile(calibrationFilePath);
                    if (artifactFiles != null && artifactFiles.Count > 0)
                    {
                        bool AreODXFFilesPresent = false;
                        bool AreHexFilesPresent = false;

                        foreach (var artifactFile in artifactFiles)
                        {
                            // Extensions are matched case-insensitively, so "A.ODX-F" and "b.Hex"
                            // both count; every other file in the archive is dropped.
                            if (artifactFile.EndsWith(".odx-f", StringComparison.InvariantCultureIgnoreCase))
                            {
                                AreODXFFilesPresent = true;
                                gtis5specificFilePaths.Add(artifactFile);
                            }
                            else if (artifactFile.EndsWith(".hex", StringComparison.InvariantCultureIgnoreCase))
                            {
                                AreHexFilesPresent = true;
                                gtis5specificFilePaths.Add(artifactFile);
                            }
                        }
                        // Both kinds are required: an archive with, say, two .hex files and no
                        // .odx-f ends up empty, which callers read as having no usable artifacts.
                        if (!(AreHexFilesPresent && AreODXFFilesPresent))
                        {
                            gtis5specificFilePaths.Clear();
                        }
                    }
                }

                // This exit entry sits inside the try, so it is only written when no exception
                // occurred.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, null,
                    new ReturnValue() { Type = "List<string>", Value = gtis5specificFilePaths, }), LogLevel.DEBUG);
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occurred  Generic Exception", _className, methodName, null, null, e), LogLevel.ERROR);
            }

            return gtis5specificFilePaths;
        }

        /// <summary>
        /// Returns the error code for whether the calibration named by the parameters fits. A
        /// missing parameter, file or identifier, or a product mismatch, yields the code for false
        /// without calling the data service.
        /// </summary>
        public override int CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string methodName = "CheckCalibrationCompatibility";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>()
                {
                    new Argument(){Name = "compatibilityCheckParameters",Value=compatibilityCheckParameters,Type="Dictionary<string, string>"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, arguments), LogLevel.DEBUG);
            }

            bool isCompatibleSomewhere = false;
            bool areODXFFilesPresent = false;
            List<string> artifactFiles = null;
            string calibrationPath = string.Empty;
            string productID = string.Empty;
            string calibrationFilename = string.Empty;

            // All three keys must be present and ProductID must be non-empty; CalibrationPath and
            // SCM_CODE may be empty strings and still pass.
            if (compatibilityCheckParameters != null && compatibilityCheckParameters.TryGetValue("CalibrationPath", out calibrationPath) && compatibilityCheckParameters.TryGetValue("SCM_CODE", out calibrationFilename) 
                && compatibilityCheckParameters.TryGetValue("ProductID", out productID) && !string.IsNullOrEmpty(productID))
            {
                // Example: CalibrationPath "C:/cal", SCM_CODE "AB12" and ProductID "XyZ" give
                // "C:/cal/AB12.xyz". Only the extension is lower-cased; the later Product_ID
                // comparison uses the original casing.
                string calibrationFilePath = calibrationPath + "/" + calibrationFilename + "." + productID.ToLower();

                if (File.Exists(calibrationFilePath))
                {
                    artifactFiles = ExtractGTIS5SpecificArtifacts(calibrationFilePath);
                }

                // This flag is true whenever extraction returned a non-empty list, which by the
                // filtering rule means at least one .odx-f and one .hex were found.
                areODXFFilesPresent = artifactFiles != null && artifactFiles.Count > 0;
            }
 
            if (areODXFFilesPresent)
            {
                // A data service that does not implement IEcuCalibrationDataService leaves the
                // result false.
                if (_dataService is IEcuCalibrationDataService dataService)
                {
                    // The reader gets the directory of the first filtered artifact as the
                    // calibration folder, and "GTIS5" as the system type, which it requires to be
                    // non-empty.
                    string calibrationFolderPath = Path.GetDirectoryName(artifactFiles[0]);
                    var flashPackageReader = new GTIS5FlashPackageReader(artifactFiles, "GTIS5",
                        calibrationFolderPath);

                    // ReadPackage returns null on any failure, so the as-cast and the null check
                    // below cover both errors and other package types.
                    var flashPackageData = flashPackageReader.ReadPackage() as GTIS5FlashPackageData;

                    // All five identifiers must exist, and the ODX-F Product_ID must equal
                    // ProductID exactly (ordinal, case-sensitive); ECU_Code only has to be
                    // present.
                    if (flashPackageData != null && flashPackageData.Identifiers.TryGetValue("ECU_Code", out string ecu_Code) &&
                        flashPackageData.Identifiers.TryGetValue("ECU_Identifier", out string ecu_Identifier) &&
                        flashPackageData.Identifiers.TryGetValue("Start_Boot_Loader_Version", out string startBootLoaderVersion) &&
                        flashPackageData.Identifiers.TryGetValue("End_Boot_Loader_Version", out string endBootLoaderVersion)
                        && flashPackageData.Identifiers.TryGetValue("Product_ID", out string odxfProductID) && productID.Equals(odxfProductID))
                    {
                        // These entries go into the caller's own dictionary, which the data
                        // service then receives; Dictionary.Add throws if one of these keys is
                        // already there, and nothing in this method catches that.
                        compatibilityCheckParameters.Add("ODXF_ECU_Identifier", ecu_Identifier);
                        compatibilityCheckParameters.Add("ODXF_Start_Boot_Loader_Version", startBootLoaderVersion);
                        compatibilityCheckParameters.Add("ODXF_End_Boot_Loader_Version", endBootLoaderVersion);
                        isCompatibleSomewhere = dataService.CheckCalibrationCompatibility(compatibilityCheckParameters);
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, $"Result of CheckCalibrationCompatibility from DataService = {isCompatibleSomewhere}.", 
                _className, methodName, null, null), LogLevel.DEBUG);

            // The inherited helper maps the boolean to a CalibrationCompatibilityCheckErrorCodes
            // value, which is returned as its integer.
            var result = GetCalibrationCompatibilityErrorCode(isCompatibleSomewhere);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName, null,
                new ReturnValue() { Type = "CalibrationCompatibilityCheckErrorCodes", Value = result }), LogLevel.DEBUG);

            return (int)result;
        }
    }
}
