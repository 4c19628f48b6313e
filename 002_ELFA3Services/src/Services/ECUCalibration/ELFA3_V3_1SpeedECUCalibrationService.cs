/*
 * Extracts a nested ELFA3 V3.1 speed calibration package, checks whether an ECU may be programmed,
 * and decides whether a newer calibration revision exists. ExtractCalibration runs the base
 * extraction, opens the inner ZIP through the decrypter, deletes the outer files, and splits the
 * result into XML and BIN lists. If the first XML file's configuration table lists all six
 * required config files, it returns only XML then BIN paths. CheckPreProgrammingConditions and
 * ExecuteIsCalibrationRevisionAvailable read caller-supplied parameters and show translated
 * dialogs or build update-check results. All methods share classIdentifierString for log messages
 * and tsts for dialog text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Applications.Core;
using BaseServices;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration.Models;
using Common.Models;
using ELFA3Services.Models;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using EltaNia.Services.ECUCalibration.Models;
using EltaNia.Models.Metadata;
using Common;
using MetadataServices.Services;
using SecurityServices;

namespace ELFA3Services.Services.ECUCalibration
{
    /// <summary>
    /// ELFA3 (V3.1) implementation of the speed ECU calibration service
    /// </summary>
    internal class ELFA3_V3_1SpeedECUCalibrationService : ZenvivanSpeedEcuCalibrationService
    {
        #region Members

        /// <summary>
        /// Set once in the constructor and passed as the class name in every log message this class
        /// writes.
        /// </summary>
        private string classIdentifierString;
        /// <summary>
        /// Translation lookup used for dialog titles and messages; taken from metadataService in
        /// the constructor, so that argument must not be null.
        /// </summary>
        private readonly MetadataServices.Metadata.ITranslationMetadataService tsts = null;

        #endregion

        #region Constructors       

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ELFA3_V3_1SpeedECUCalibrationService(string workingDir, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService, WebServiceWrapper webServiceWrapper = null, ICalFileDecrypter calFileDecrypter = null, MetadataServices.Services.IAppSecurityMetadataService appSecurityMetadataService = null)
            : base(workingDir, dataService, metadataService, webServiceWrapper, calFileDecrypter, appSecurityMetadataService)
        {
            classIdentifierString = "ELFA3_V3_1SpeedECUCalibration";
            tsts = metadataService.TranslationMetadata;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Entry point for extracting calibration files from a calibration zip file for ELFA3 (V3.1).
        /// Flow:
        /// 1) Call base calibration extraction to unpack the outer calibration ZIP.
        /// 2) Extract the inner ZIP through the SpeedCalibrationFileDecrypter and delete the files of the outer ZIP.
        /// 3) Split the extracted files into *.xml and *.bin.
        /// 4) Validate the first XML file. If valid, return XML then BIN, otherwise return all extracted files.
        /// </summary>
        /// <param name="authToken">Authentication token keeping the session information</param>
        /// <param name="calibrationFilePath">Filepath of the calibration file to be extracted</param>
        /// <param name="outputFolderPath">Path denoting the location where the extracted files are to be placed</param>
        /// <returns>List of filepaths of the extracted calibration files</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath)
        {
            string methodName = "ExtractCalibration";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument> { new Argument { Name = "authToken", Value = authToken, Type = "AuthToken" }, new Argument { Name = "calibrationFilePath", Value = calibrationFilePath, Type = "String" }, new Argument { Name = "outputFolderPath", Value = outputFolderPath, Type = "String" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution Started", classIdentifierString, methodName, inputArgs), LogLevel.DEBUG);
            }

            // 1) Extract outer ZIP at 'outputFolderPath'
            List<string> outerCalibrationFilePaths = new List<string>();
            // The base extraction unpacks the outer package into outputFolderPath; a null or empty
            // result skips straight to the error log below.
            outerCalibrationFilePaths = base.ExtractCalibration(authToken, calibrationFilePath, outputFolderPath);

            // 2) Extract the inner ZIP and delete the files of the outer ZIP
            if (outerCalibrationFilePaths != null && outerCalibrationFilePaths.Count > 0)
            {
                // A copy is kept because the variable is reassigned on the next line, and the
                // outer files must still be known so they can be deleted.
                List<string> outerCalibrationZipFilePath = new List<string>(outerCalibrationFilePaths);
                // Only the first outer path is opened as the inner ZIP. The decrypter must be a
                // SpeedCalibrationFileDecrypter, otherwise this cast throws InvalidCastException.
                outerCalibrationFilePaths = ((SpeedCalibrationFileDecrypter)CalFileDecrypter).ExtractZipFile(outerCalibrationFilePaths[0], null);
                // Outer files are deleted whether or not the inner extraction produced anything,
                // so a failed inner extraction leaves only whatever the decrypter wrote.
                DeleteFiles(outerCalibrationZipFilePath);
                if (outerCalibrationFilePaths != null && outerCalibrationFilePaths.Count > 0)
                {
                    // 3) Split extracted files into XML and BIN files
                    List<string> xmlFiles = GetXmlFiles(outerCalibrationFilePaths);
                    // The list passed here is known to be non-null, which GetBinFiles needs
                    // because it has no null check.
                    List<string> binFiles = GetBinFiles(outerCalibrationFilePaths);

                    // 4) Validate the first XML file
                    var (isValid, config) = xmlFiles.Count > 0 ? ReadAndValidateXmlFile(xmlFiles[0]) : (false, (ELFAFlashFileConfigurations)null);

                    // On success the list is rebuilt as every XML path, then every BIN path. Other
                    // extensions are left out of the result but stay on disk, e.g. [a.bin,
                    // cfg.xml, notes.txt] becomes [cfg.xml, a.bin].
                    if (isValid)
                    {
                        outerCalibrationFilePaths.Clear();
                        outerCalibrationFilePaths.AddRange(xmlFiles);
                        outerCalibrationFilePaths.AddRange(binFiles);
                    }
                    // When validation fails, every extracted path is returned in the order the
                    // decrypter produced them.
                    return outerCalibrationFilePaths;
                }
            }
            // Reached when either extraction step gave null or an empty list; that same null or
            // empty list is returned to the caller.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ECU Calibration : Execution failed while extracting calibration file", classIdentifierString, methodName, null, new ReturnValue { Type = "List<string>", Value = outerCalibrationFilePaths }), LogLevel.ERROR);
            return outerCalibrationFilePaths;

        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Returns the XML files of the given file list
        /// </summary>
        /// <param name="extractedFiles"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<string> GetXmlFiles(List<string> extractedFiles)
        {
            // A null input gives null rather than an empty list, so callers must check for null
            // before reading Count.
            if (extractedFiles == null) return null;

            // The match ignores case because of ToLower, so "DATA.XML" is included; only the final
            // extension counts.
            return extractedFiles
                .Where(f => f.ToLower().EndsWith(".xml"))
                .ToList();
        }

        /// <summary>
        /// Returns the BIN files of the given file list
        /// </summary>
        /// <param name="extractedFiles"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<string> GetBinFiles(List<string> extractedFiles)
        {
            // There is no null check here; passing null makes Where throw ArgumentNullException.
            return extractedFiles
                .Where(f => f.ToLower().EndsWith(".bin"))
                .ToList();
        }


        /// <summary>
        /// Deletes the given files.
        /// </summary>
        /// <param name="filePaths"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DeleteFiles(List<string> filePaths)
        {
            string methodName = "DeleteFiles";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>
                {
                    new Argument { Name = "filePaths", Value = filePaths, Type = "List<string>" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution Started", classIdentifierString, methodName, inputArgs), LogLevel.DEBUG);
            }

            // Each path is handled on its own: missing files are skipped, and a failed delete is
            // logged so the remaining files are still tried. A null list throws before the loop
            // starts.
            foreach (string path in filePaths)
            {
                try
                {
                    if (System.IO.File.Exists(path))
                    {
                        System.IO.File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ECUCalibration : Unexpected error", classIdentifierString, methodName, null, null, ex), LogLevel.ERROR);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution Completed", classIdentifierString, methodName), LogLevel.DEBUG);
        }


        /// <summary>
        /// Deserializes the given configuration XML file and validates that it lists the required configuration files.
        /// </summary>
        /// <param name="xmlFilePath"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public (bool, ELFAFlashFileConfigurations) ReadAndValidateXmlFile(string xmlFilePath)
        {
            string methodName = "ReadAndValidateXmlFile";
            ELFAFlashFileConfigurations ELFAFlashFileConfig = null;
            try
            {
                // The serializer maps the XML root onto ELFAFlashFileConfigurations; elements that
                // do not match the model's attributes are ignored by XmlSerializer.
                XmlSerializer serializer = new XmlSerializer(typeof(ELFAFlashFileConfigurations));

                // read file as string
                string xmlContent = File.ReadAllText(xmlFilePath);

                // Any failure here, such as a missing file or malformed XML, is caught below and
                // leaves the configuration null instead of throwing.
                ELFAFlashFileConfig = (ELFAFlashFileConfigurations)serializer.Deserialize(new StringReader(xmlContent));
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ECUCalibration : Unexpected error", classIdentifierString, methodName, null, null, ex), LogLevel.ERROR);
            }
            // Validation still runs on a null configuration and returns false, because the
            // null-conditional chain yields an empty name list.
            return (ValidateConfigXmlHasConfigTableFile(ELFAFlashFileConfig), ELFAFlashFileConfig);
        }

        /// <summary>
        /// Checks that the configuration table lists all required configuration files.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool ValidateConfigXmlHasConfigTableFile(ELFAFlashFileConfigurations config)
        {
            // Xml file names in config(Name fields)
            var xmlFilesList = config?.ConfigurationTable?.ConfigurationFiles?.Select(x => x.Name).ToList() ?? new List<string>();

            // Names are matched case-insensitively against the Name fields of the configuration
            // table. Extra or repeated entries in the table have no effect; only missing required
            // names cause failure.
            List<string> requiredConfigFileNames = new List<string>
            {
            "ConfigManifest.xml",
            "ConfigCal.xml",
            "ConfigCommon.xml",
            "ConfigTorlalorUser.xml",
            "ConfigHwDescription.xml",
            "ConfigPackagesCustomizable.xml"
            };

            // Validation passes if all required config file names are present
            bool allValid =
                !requiredConfigFileNames.Where(name => !xmlFilesList.Contains(name, StringComparer.OrdinalIgnoreCase)).ToList().Any();

            // True only when all six names are found, e.g. a table listing five of them plus
            // "Other.xml" gives false.
            return allValid;
        }





        /// <summary>
        /// Check pre-programming conditions to be satisfied before considering an ECU software update as successful.
        /// </summary>
        /// <param name="validationParameters">Collection of parameters which are required to check pre-programming conditions</param>
        /// <returns>True if pre-programming conditions are met</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool CheckPreProgrammingConditions(IReadOnlyDictionary<string, string> validationParameters)
        {
            string methodName = "CheckPreProgrammingConditions";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument> { new Argument { Name = "validationParameters", Value = validationParameters, Type = "IReadOnlyDictionary<string, string>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution Started", classIdentifierString, methodName, inputArgs), LogLevel.DEBUG);
            }

            // Stays false for a null dictionary, for a missing attempts key, and whenever the
            // detection-error branch ran, so every path that proves nothing fails closed.
            bool returnValue = false;
            bool error = false;

            if (validationParameters != null)
            {
                // The visibility value is searched for two indicators, detection failure and
                // multiple ECUs detected; either one leads to the error dialog.
                if (validationParameters.TryGetValue(Constants.ECU_VALIDATION_VISIBILITY_KEY, out string errorKeyVisible) && errorKeyVisible != null)
                {
                    if (errorKeyVisible.Contains(Constants.ECU_DETECTION_FAILURE_INDICATOR) || errorKeyVisible.Contains(Constants.ECU_MULTIPLE_ECU_DETECTED_INDICATOR))
                    {
                        // When no dialog service is registered, error stays false and the method
                        // goes on to the run-location check as if no indicator had been found.
                        if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out var dialogService))
                        {
                            var dialogContext = new ZenvivanECUCalibrationErrorDialogContext(tsts.Get("CM262", MetadataServices.Metadata.TargetMetadataType.Content))
                            {
                                ErrorCode = 33624597,
                                Title = tsts.Get("ECUERRORTITLE", MetadataServices.Metadata.TargetMetadataType.Content)
                            };
                            // Null-conditional calls mean a null service or dialog is skipped
                            // without throwing, and error is still set afterwards.
                            var dialog = dialogService?.CreateDialog(dialogContext);
                            dialog?.ShowDialog();
                            // Setting error stops the run-location check below, so the method
                            // returns false after the user has seen the error.
                            error = true;
                        }
                    }
                }

                // The value stored under ECU_VALIDATION_ATTEMPTS_KEY is compared as a run
                // location; if the key is missing or its value is null, the result stays false.
                if (!error && validationParameters.TryGetValue(Constants.ECU_VALIDATION_ATTEMPTS_KEY, out string runLocation) && runLocation != null)
                {
                    if (runLocation == RunLocation.TESTCELL.ToString())
                    {
                        // In the test cell the user must confirm; only an explicit YES answer
                        // gives true, with YES offered as the default choice.
                        returnValue = ApplicationContext.ServiceLocator.GetInstance<IDialogService>().CreateDialog(new DialogContext(tsts.Get("ECUDVALATTEMPTSMSG", MetadataServices.Metadata.TargetMetadataType.Content), MessageType.QUESTION, ResultSelectionOptions.YESNO, DialogResult.YES) { Title = tsts.Get("ECUERRORTITLE", MetadataServices.Metadata.TargetMetadataType.Content) }).ShowDialog() == DialogResult.YES;
                    }
                    else
                    {
                        // Any run location other than TESTCELL passes without asking the user.
                        returnValue = true;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution Completed", classIdentifierString, methodName, null, new ReturnValue { Type = "bool", Value = returnValue }), LogLevel.DEBUG);
            return returnValue;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override async Task<CalibrationUpdateCheckResultDataOM> ExecuteIsCalibrationRevisionAvailable(string accessToken, ICalibrationDetailsContext calibrationDetailsContext)
        {
            string methodName = "ExecuteIsCalibrationRevisionAvailable";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> inputArgs = new List<Argument>(){ new Argument { Name = "accessToken", Value = accessToken, Type = "string" }, new Argument { Name = "calibrationDetailsContext", Value = calibrationDetailsContext, Type = "ICalibrationDetailsContext" }};
                MsgLogger.Instance?.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution Started", classIdentifierString, methodName, inputArgs), LogLevel.DEBUG);
            }

            // A blank version code returns a no-calibration result with error 33624067 at once;
            // this early return skips the completion log. The context itself must not be null.
            if (string.IsNullOrWhiteSpace(calibrationDetailsContext.CalibrationVersionCode))
            {
                return new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Unknown, string.Empty, RevisonCalType.FETCH_NO_CAL, new ECUCalibrationError(33624067, 33624067));
            }
            ZenvivanCalibrationUpdateCheckResultDataOM isRevisionAvailableResult = null;
            // Calibrations served by the Torlalor web server use the base lookup; its result must
            // be a ZenvivanCalibrationUpdateCheckResultDataOM for this cast to succeed.
            if (calibrationDetailsContext.TargetCalibrationServer.Equals(ZenvivanCalibrationServers.TorlalorCalibrationOverWeb))
            {
                isRevisionAvailableResult = (ZenvivanCalibrationUpdateCheckResultDataOM) await base.ExecuteIsCalibrationRevisionAvailable(accessToken, calibrationDetailsContext);
            }
            else
            {
                Revision revision = null;
                string versionCode = null;
                int result = 0;
                // The version code must be at least ten characters long, otherwise Substring
                // throws. For example, "X05ABCDEFG" gives current part version "05" here and
                // lookup key "ABCDEFG" on the next line.
                string partVersionString = calibrationDetailsContext.CalibrationVersionCode.Substring(1, 2);

                // The seven characters from index 3, together with the configured user name,
                // select which revisions are returned for comparison.
                var comparisonRevisionList = await ExecuteIsCalibrationRevisionAvailable_ZenvivanVersion(accessToken,  calibrationDetailsContext.CalibrationVersionCode.Substring(3, 7),  AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName);

                // Both a failed fetch (null) and no matching calibration (empty) produce the same
                // no-calibration result with error 33624067.
                if (comparisonRevisionList == null || comparisonRevisionList.Count == 0)
                {
                    ZenvivanCalibrationUpdateCheckResultDataOM failureIsRevisionAvailableResult = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Unknown, string.Empty, RevisonCalType.FETCH_NO_CAL, new ECUCalibrationError(33624067, 33624067));
                    MsgLogger.Instance?.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ECUCalibration : There was either an error fetching ECU calibration revisions or no calibration(s) was found", classIdentifierString, methodName, null, new ReturnValue { Value = failureIsRevisionAvailableResult, Type = "ZenvivanCalibrationUpdateCheckResultDataOM" }), LogLevel.ERROR);
                    return failureIsRevisionAvailableResult;
                }
                else if (comparisonRevisionList != null)
                {
                    if (!string.IsNullOrWhiteSpace(partVersionString))
                    {
                        // Only the first revision in the list is compared, whatever order the
                        // fetch returned.
                        revision = comparisonRevisionList[0];
                    }

                    if (revision != null)
                    {
                        versionCode = revision.supplierPartVersion;
                    }
                }
                // If either value fails to parse as an integer, result stays 0 and is treated as a
                // match below. For example, available "07" against current "05" gives Math.Sign(1)
                // = 1, so an update is reported.
                if (int.TryParse(versionCode, out int availableVersion) && int.TryParse(partVersionString, out int currentVersion))
                {
                    result = Math.Sign(availableVersion.CompareTo(currentVersion));
                }

                switch (result)
                {
                    //Match
                    case 0:
                        {
                            // The same version means no update is needed; the description is the
                            // ECM code base and revision joined by a space.
                            isRevisionAvailableResult = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Unknown, revision.ecmCodeBase+ " " +revision.ecmCodeRevision, RevisonCalType.LOCAL_CAL, null);
                            break;
                        }
                    //New version available
                    case 1:
                        {
                            // A newer supplier part version sets the update flag to true with no
                            // error attached.
                            isRevisionAvailableResult = new ZenvivanCalibrationUpdateCheckResultDataOM(true, CalibrationSource.Unknown, revision.ecmCodeBase + " " + revision.ecmCodeRevision, RevisonCalType.LOCAL_CAL, null);
                            break;
                        }
                    //Downgrade
                    case -1:
                        {
                            // An older available version is reported as a downgrade with error 27
                            // and is not offered as an update.
                            isRevisionAvailableResult = new ZenvivanCalibrationUpdateCheckResultDataOM(false, CalibrationSource.Unknown, revision.ecmCodeBase + " " + revision.ecmCodeRevision, RevisonCalType.LOCAL_CAL, new ECUCalibrationError(27, 27));
                            MsgLogger.Instance?.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "ECUCalibration : Downgrade found", classIdentifierString, methodName, null), LogLevel.ERROR);
                            break;
                        }
                }
                revision = null;
                versionCode = null;
                partVersionString = null;
            }

            // The Torlalor path and the version-comparison path both end here and log the result
            // they produced.
            MsgLogger.Instance?.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "ECUCalibration : Execution completed", classIdentifierString, methodName, null, new ReturnValue { Value = isRevisionAvailableResult, Type = "ZenvivanCalibrationUpdateCheckResultDataOM" }), LogLevel.DEBUG);
            return isRevisionAvailableResult;
        }
        #endregion
    }
}
