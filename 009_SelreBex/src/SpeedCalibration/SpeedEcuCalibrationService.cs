/*
 * Checks whether a newer ECM calibration exists for an ECU by overriding one step of the Accelera
 * speed calibration service. A missing version code is rejected with an invalid result, and so is
 * a Dexter-server code without "TCDXMN". For the calibration-over-web server the check defers to
 * the base lookup. For any other server it splits the version code on '-' and fetches revisions
 * for the part before the dash and the configured user name. It then compares the first revision's
 * supplier part number with the part after the dash to decide whether an update is available.
 */
using EltaNia.Models.Metadata;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using Applications.Core;
using BaseServices;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;
using BaseServices.Services.ECUCalibration.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SpeedCalibration
{
    internal class SpeedEcuCalibrationService : AcceleraSpeedEcuCalibrationService
    {
        private string className;
        private const string ShortName = "SelreBex";
        /// <summary>
        /// Passes the working directory and both services to the base and fills the remaining three
        /// base arguments with null.
        /// </summary>
        public SpeedEcuCalibrationService(string workingDir, IDataService dataService, MetadataServices.Metadata.IMetadataService metadataService) : 
            base(workingDir, dataService, metadataService, null, null, null)
        {
            string methodName = nameof(SpeedEcuCalibrationService);
            // Only the constructor arguments are traced; the constructor does nothing else.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = nameof(workingDir), Value = workingDir, Type = nameof(String) });
                args.Add(new Argument { Name = nameof(IDataService), Value = dataService, Type = nameof(IDataService) });
                args.Add(new Argument { Name = nameof(MetadataServices.Metadata.IMetadataService), Value = metadataService, Type = nameof(MetadataServices.Metadata.IMetadataService) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, ShortName, className, methodName, args), LogLevel.TRACE);
            }
        }

        /// <summary>
        /// Returns the base result unchanged for the calibration-over-web server and builds an
        /// Accelera result for other servers. Every result built in this method reports
        /// CalibrationSource.ECM.
        /// </summary>
        protected override async Task<CalibrationUpdateCheckResultDataOM> ExecuteIsCalibrationRevisionAvailable(
            string accessToken,
            ICalibrationDetailsContext calibrationDetailsContext)
        {
            string methodName = nameof(ExecuteIsCalibrationRevisionAvailable);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                // The access token is replaced by "***" so its value is not written to the log.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.TRACE,
                    ShortName,
                    className,
                    methodName,
                    new List<Argument>
                    {
                        new Argument { Name = nameof(accessToken), Value = "***", Type = nameof(String) },
                        new Argument { Name = nameof(calibrationDetailsContext), Value = calibrationDetailsContext, Type = nameof(ICalibrationDetailsContext) }
                    }), LogLevel.TRACE);
            }
            // The null test comes first, so Contains is never called on a null code. A Dexter code
            // that does contain "TCDXMN" passes on to the revision lookup below, since Dexter is
            // not the over-web server.
            if (calibrationDetailsContext.CalibrationVersionCode == null || (calibrationDetailsContext.TargetCalibrationServer.Equals(ZenvivanCalibrationServers.TorlalorDexter) &&
                !calibrationDetailsContext.CalibrationVersionCode.Contains("TCDXMN"))) //Change for Dexter
            {
                // If the calibration version code is null
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                                    LogLevel.TRACE,
                                    ShortName,
                                    className,
                                    methodName), LogLevel.TRACE);
                // Not-available result with an empty revision name and Invalid type, carrying the
                // option-not-available and update-check error codes.
                return new AcceleraCalibrationUpdateCheckResultDataOM(
                    false,
                    CalibrationSource.ECM,
                    string.Empty,
                    RevisonCalType.Invalid,
                    new ECUCalibrationError(
                        (int)ECMErrorCodes.ECMCalibrationOptionNotAvailable7,
                        (int)ECMErrorCodes.ECMCalibrationUpdateCheckError7));
            }

            // Declared with the Zenvivan type. The Accelera results assigned below must derive
            // from it for these assignments to compile.
            ZenvivanCalibrationUpdateCheckResultDataOM request = null;

            // Only this server goes through the base lookup, which returns the Zenvivan result type.
            if (calibrationDetailsContext.TargetCalibrationServer.Equals(ZenvivanCalibrationServers.TorlalorCalibrationOverWeb))
            {
                // this will utilize the base when not Accelera
                request =
                    (ZenvivanCalibrationUpdateCheckResultDataOM)
                    await base.ExecuteIsCalibrationRevisionAvailable(
                        accessToken,
                        calibrationDetailsContext);
            }
            else
            {
                Revision ecmRevision = null;
                String calibratonPartNumber = null;
                // A code without a dash yields an empty supplier version, since Split then
                // returns a single element.
                string[] versionCodeParts = calibrationDetailsContext.CalibrationVersionCode.Split('-');
                // For "ABC-0005" the parts are "ABC" and "0005". Anything after a second dash is
                // dropped.
                string revsionSupPartVSerion = versionCodeParts.Length > 1 ? versionCodeParts[1] : string.Empty;
                // Accelra CalibrationsOverWeb
                List<Revision> revList =
                    await
                    ExecuteIsCalibrationRevisionAvailable_ZenvivanVersion(
                        accessToken,
                        calibrationDetailsContext.CalibrationVersionCode.Split('-')[0],
                        AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName);
                // A null or empty list ends the check with a file-not-available result logged at
                // ERROR, before any revision is read.
                if (revList == null || revList.Count == 0)
                {
                    AcceleraCalibrationUpdateCheckResultDataOM result = new AcceleraCalibrationUpdateCheckResultDataOM(false, CalibrationSource.ECM, string.Empty, RevisonCalType.Invalid, new ECUCalibrationError(Convert.ToInt32(ECMErrorCodes.ECMCalibrationFileNotAvailable7), Convert.ToInt32(ECMErrorCodes.ECMCalibrationFileNotAvailable7)));
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, ShortName, className, methodName, null, new ReturnValue { Value = result, Type = nameof(CalibrationUpdateCheckResultDataOM) }), LogLevel.ERROR);
                    return result;
                }
                // Always true here, since the null and empty cases already returned above.
                if (revList != null)
                {
                    // An empty supplier version leaves ecmRevision null, which ends the check
                    // with an error result below.
                    if (string.IsNullOrEmpty(revsionSupPartVSerion) == false)
                    {
                        // Only the first revision in the list is compared, so the lookup's
                        // ordering decides which one counts.
                        ecmRevision = revList[0];
                    }
                    if (ecmRevision != null)
                    {
                        // The part number is the supplier part version up to its first underscore,
                        // so "0007_B" gives "0007".
                        calibratonPartNumber = ecmRevision.supplierPartVersion.Split('_')[0];
                    }
                }
                if (ecmRevision == null)
                {
                    AcceleraCalibrationUpdateCheckResultDataOM result = new AcceleraCalibrationUpdateCheckResultDataOM(false, CalibrationSource.ECM, string.Empty, RevisonCalType.Invalid, new ECUCalibrationError(Convert.ToInt32(ECMErrorCodes.ECMCalibrationFileNotAvailable7), Convert.ToInt32(ECMErrorCodes.ECMCalibrationFileNotAvailable7)));
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, ShortName, className, methodName, null, new ReturnValue { Value = result, Type = nameof(CalibrationUpdateCheckResultDataOM) }), LogLevel.ERROR);
                    return result;
                }
                // Ordinal comparison works character by character. "0007" against "0005" gives 1,
                // and "9" against "10" also gives 1 because '9' sorts after '1'. Math.Sign maps
                // any result to -1, 0 or 1, so the three cases cover every outcome.
                switch (Math.Sign(string.Compare(calibratonPartNumber, revsionSupPartVSerion, StringComparison.Ordinal)))
                {
                    // Equal parts mean no update is reported. The revision is named
                    // codeBase-codeRevision, for example "ABC-0007".
                    case 0:
                        request =
                           new AcceleraCalibrationUpdateCheckResultDataOM(
                               false,
                               CalibrationSource.ECM,
                               ecmRevision.ecmCodeBase + "-" + ecmRevision.ecmCodeRevision,
                               RevisonCalType.Base,
                               null);
                        break;
                    // A greater revision part is the only outcome here that reports an update as
                    // available.
                    case 1:
                        request =
                            new AcceleraCalibrationUpdateCheckResultDataOM(
                                true,
                                CalibrationSource.ECM,
                                ecmRevision.ecmCodeBase + "-" + ecmRevision.ecmCodeRevision,
                                RevisonCalType.Base,
                                null);
                        break;
                    // A revision part lower than the ECU's reports no update and the
                    // ECMCalibrationFileNotAvailable code, not the variant with the 7 suffix used
                    // by the earlier error results.
                    case -1:
                        request =
                          new AcceleraCalibrationUpdateCheckResultDataOM(
                              false,
                              CalibrationSource.ECM,
                              ecmRevision.ecmCodeBase + "-" + ecmRevision.ecmCodeRevision,
                              RevisonCalType.Base,
                              new ECUCalibrationError((int)ECMErrorCodes.ECMCalibrationFileNotAvailable, (int)ECMErrorCodes.ECMCalibrationFileNotAvailable));
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                           LogLevel.ERROR,
                           ShortName,
                           className,
                           methodName), LogLevel.ERROR);
                        break;
                }
                // Clears the locals before the shared trace entry and return; request is left as
                // set by the switch.
                ecmRevision = null;
                calibratonPartNumber = null;
                revsionSupPartVSerion = null;
            }

            // Both branches end here, so the over-web result and the Accelera result are traced
            // and returned the same way.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                LogLevel.TRACE,
                ShortName,
                className,
                methodName,
                null,
                new ReturnValue { Value = request, Type = nameof(CalibrationUpdateCheckResultDataOM) }), LogLevel.TRACE);
            return request;
        }
    }
}
