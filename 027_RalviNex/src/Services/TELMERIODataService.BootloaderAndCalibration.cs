/*
 * Adds controller-control operations to a partial UDS data service: moving the controller into its
 * FBL session and polling until a read shows boot state, gathering flash download data from a file
 * reader, reading calibration inputs, and checking calibration compatibility against values read
 * from the controller. Some methods only forward to the TELMERIOCommService behind CommService,
 * while the rest build on the inherited Read, Write and SetSession calls. IsControllerInBootState
 * is the shared probe: both bootloader-entry methods poll it after SetSession, and
 * GetECUStateParameters turns it into the "Flash" or "Diag" entry that
 * ReadECUCalibrationParameters returns with the calibration values. Most methods log an entry
 * message, with arguments when INFO logging is on, and an exit message with the result.
 */
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using EltaNia.Services;
using RalviNex.Services.Comms;
using EltaNia.Models;
using EltaNia.Services.Comms;
using EltaNia.Services.ECUCalibration;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace RalviNex.Services
{
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService
    {
        /// <summary>
        /// The call goes to the comm service through an as-cast. If CommService is not an
        /// TELMERIOCommService, the cast yields null and the call throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CheckDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800)
        {
            // The method name is taken by reflection for the log entries, and NoInlining keeps
            // GetCurrentMethod reporting this method rather than a caller it could have been
            // inlined into.
            String methodName = MethodBase.GetCurrentMethod().Name;
            // The argument list is built only when INFO messages will be kept, so the allocation
            // is skipped when logging is turned down.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short"}
                        
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            // The comm service's answer is returned unchanged; this wrapper adds only the entry
            // and exit logging around it.
            bool dgSigCheckSet = (CommService as TELMERIOCommService).CheckDigitalSignatureKeyIndex(timeoutMilliSeconds);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = dgSigCheckSet }), Applications.Core.LogLevel.INFO);
            return dgSigCheckSet;
        }

        /// <summary>
        /// Same forwarding pattern as CheckDigitalSignatureKeyIndex: the 800 ms default timeout is
        /// passed through unchanged and the comm service's boolean is logged and returned as is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetDigitalSignatureKeyIndex(short timeoutMilliSeconds = 800)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short"}

                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            bool dgSigCheckSet = (CommService as TELMERIOCommService).SetDigitalSignatureKeyIndex(timeoutMilliSeconds);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = dgSigCheckSet }), Applications.Core.LogLevel.INFO);
            return dgSigCheckSet;
        }
            
        /// <summary>
        /// Requests superuser mode through the comm service with a shorter 500 ms default timeout;
        /// the boolean result comes straight from the comm service and is logged before it is
        /// returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SetSuperuser(short timeoutMilliSeconds = 500)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short"}

                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            bool bSetSuperUserMode = (CommService as TELMERIOCommService).SetSuperuser(timeoutMilliSeconds);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = bSetSuperUserMode }), Applications.Core.LogLevel.INFO);
            return bSetSuperUserMode;
        }

        /// <summary>
        /// put the controller to bootloader state and wait for the state to be set for retryCount times
        /// </summary>
        /// <param name="retryCount">the number of times to wait for the state to be set</param>
        /// <returns>"true" if it boot state succeeds; otherwise "false"</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GoToBootloaderState(int retryCount)
        {
            
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "retryCount", Value = retryCount, Type = "int"}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            // Starts false and is set only by a successful boot-state check, so a failed
            // SetSession or a run of failed probes both return false, and the controller is not
            // probed at all when the session request fails.
            bool goTobootState = false;
            if  (SetSession(Common.SessionType.FBL, 2000, 0, 1000))
            {
                // The first probe comes 2000 ms after the session request; this sleep and the 200
                // ms ones below block the calling thread for their whole length.
                System.Threading.Thread.Sleep(2000);
                if(IsControllerInBootState() == false)
                {
                    // After a failed first probe, up to retryCount more probes follow, each
                    // failure followed by a 200 ms sleep. With retryCount 3 and no success that is
                    // 4 reads in all and 2000 + 3 × 200 = 2600 ms of sleeping; with retryCount 0
                    // or less the loop does not run and only the first probe counts.
                    for (int index = 0; index < retryCount; index++)
                    {
                        if (IsControllerInBootState())
                        {
                            goTobootState = true;
                            break;
                        }
                        else
                        {
                            System.Threading.Thread.Sleep(200);
                        }
                    }
                }
                else
                {
                    goTobootState = true;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = goTobootState }), Applications.Core.LogLevel.INFO);
            return goTobootState;
        }

        /// <summary>
        /// Goes to the Flash and Boot loader asynchronously
        /// </summary>
        /// <param name="retryCount">number of retries</param>
        /// <param name="statusMonitorCallback">status monitor callback</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task GoToBootloaderStateAsync(int retryCount, Action<bool, int> statusMonitorCallback)
        {
            // Runs the same sequence as GoToBootloaderState but reports progress through the
            // callback instead of a return value: the bool says whether boot state was reached and
            // the int carries a retry index.
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "retryCount", Value = retryCount, Type = "int"}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }

            // SetSession and each boot-state read run on the thread pool through Task.Run, and
            // Task.Delay replaces Thread.Sleep, so the caller's thread is not held during the
            // waits. A failed session request reports (false, 0) and returns at once.
            if (!await Task.Run(() => SetSession(Common.SessionType.FBL, 2000, 0, 1000)))
            {
                statusMonitorCallback(false, 0);
                return;
            }

            await Task.Delay(2000);

            // A boot state seen on the first probe, 2000 ms after the session request, reports
            // (true, 0) and returns before the retry loop starts.
            if (await Task.Run(() => IsControllerInBootState()))
            {
                statusMonitorCallback(true, 0);
                return;
            }

            // Each failed retry reports false with its zero-based index before the 200 ms delay,
            // so with retryCount 3 and no success the callback sees (false, 0), (false, 1),
            // (false, 2). A success inside the loop reports (true, 0) whichever retry found it.
            for (int index = 0; index < retryCount; index++)
            {
                if (await Task.Run(() => IsControllerInBootState()))
                {
                    statusMonitorCallback(true, 0);
                    break;
                }

                statusMonitorCallback(false, index);
                await Task.Delay(200);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName), Applications.Core.LogLevel.INFO);
        }

        /// <summary>
        /// Boot state is judged from one fresh read with updateCache set: it counts only when the
        /// read returns a parameter with SUCCESS status and a raw value, taken as a double, below
        /// 1000. A raw 999 gives true; 1000 or more gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool IsControllerInBootState()
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName), Applications.Core.LogLevel.INFO);
            bool ret = false;
            BaseServices.Models.IParameter booted = Read(@"@0473.0473", BaseServices.Models.ReadWriteFlags.NONE, updateCache: true);
            // The null test comes first so status and value are only touched on a real parameter;
            // the two branches below only log why the result stayed false.
            if (booted != null && booted.ReadStatus.Status == Common.Status.SUCCESS && booted.RawValueAs<double>() < 1000)
            {
                ret = true;
            }
            else if (booted != null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, string.Format(@"booted is not read (Status: {0}) successfully!!", booted.ReadStatus.Status), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = ret }), Applications.Core.LogLevel.INFO);
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, @"booted is null", LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = ret }), Applications.Core.LogLevel.INFO);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = ret }), Applications.Core.LogLevel.INFO);
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> SaveChanges(short timeoutMilliSeconds = 1000)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short"}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            var ret = false;
            var parameters = new List<string>()
                {
                    "@ChangeCfg.save_config_data"
                };

            var result = await Task.Factory.StartNew(() => (Write(parameters, null, ReadWriteFlags.NONE)));
            // Write's result is a nullable boolean here: null counts as failure, so only an
            // explicit true makes the method return true.
            ret = result != null && result.Value;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = ret }), Applications.Core.LogLevel.INFO);
            return ret;
        }

        /// <summary>
        /// Gathers flash download data from a file reader. Only EXO files take the branch below:
        /// the controller is first sent to its bootloader with memory cleared, then the bootloader
        /// identifier's download data and feature IDs are collected per module into the parameters
        /// dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<bool> TransferSegments(IFlashFileReader flashFileReader, short timeoutMilliSeconds, Action<ITransferSegmentsResultDataOM> statusMonitorCallback)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                var CArguments = new List<Argument>
                {
                    new Argument { Name = "flashFileReader", Value = flashFileReader, Type = "IFlashFileReader" },
                    new Argument { Name = "statusMonitorCallback", Value = statusMonitorCallback, Type = "Action<ITransferSegmentsResultDataOM>" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }

            var parameters = new Dictionary<Parameter, byte[]>();
            // One result object, set to the EraseMemory step with a false flag, is handed to the
            // callback on each of the three failure paths below, so the callback gets the same
            // object whichever check failed.
            TransferSegmentsResultDataOM transferSegmentsResultDataOM = new TransferSegmentsResultDataOM(TransferSegmentsSteps.EraseMemory, false, 0, 0);

            if (flashFileReader.FileFormat == FileFormat.EXO)
            {
                // GotoBootLoaderAndClearMemory runs on the thread pool with its arguments passed
                // as given; a false result logs an error, notifies the callback and stops before
                // the file's identifier is looked at.
                if (!await Task.Run(() => GotoBootLoaderAndClearMemory(200, 2, 0x00, 0x0414)))
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, @"GotoBootLoaderAndClearMemory failed", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                    statusMonitorCallback(transferSegmentsResultDataOM);
                    return false;
                }

                // The bootloader identifier from the file supplies both the main download data and
                // the feature segments; a null one ends the method with the failure callback.
                var lid = flashFileReader.GetBootLoaderIdentifier();
                if (lid == null)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, @"BL is not found", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                    statusMonitorCallback(transferSegmentsResultDataOM);
                    return false;
                }

                // Only module IDs 0 and 1 map to a parameter here, so for any other ID the
                // download data is not stored. This lookup passes false as the second argument,
                // while the feature segments below pass true.
                if ((lid.ModuleId == 0) || (lid.ModuleId == 1))
                {
                    parameters.Add(GetParameterByModuleId(lid.ModuleId, false), lid.DownLoadData);
                }

                // A non-zero ErrorCode on the identifier ends the method with the failure
                // callback, after the download data has already been placed in the dictionary.
                if (lid.ErrorCode != 0)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, @"BL is found but the laid is null", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                    statusMonitorCallback(transferSegmentsResultDataOM);
                    return false;
                }

                // Features are grouped per looked-up parameter and, as with the download data,
                // only module IDs 0 and 1 are used. When the dictionary already holds a value for
                // that parameter, the feature ID is appended to it; otherwise the feature ID alone
                // becomes the value.
                foreach(FlashFileFeatureSegment ff in lid.FeatureSegments)
                {
                    if ((ff.ModuleId == 0) || (ff.ModuleId == 1))
                    {
                        Parameter prm = GetParameterByModuleId(ff.ModuleId, true);
                        if (parameters.ContainsKey(prm))
                        {
                            byte[] bb = parameters[prm];
                            // The new array is two bytes longer than the stored one. The stored
                            // bytes go to its start and FeatureId's bytes, from BitConverter in
                            // the machine's byte order, go at offset bb.Length. A stored 4-byte
                            // value becomes 6 bytes with the feature at indices 4 and 5.
                            byte[] feature = new byte[bb.Length + 2];

                            bb.CopyTo(feature, 0);
                            BitConverter.GetBytes(ff.FeatureId).CopyTo(feature, bb.Length);
                            parameters[prm] = feature;
                        }
                        else
                        {
                                // The first feature for this parameter stores BitConverter's bytes
                                // of FeatureId as the whole value, and later features for the same
                                // parameter extend it through the branch above.
                                parameters.Add(prm, BitConverter.GetBytes(ff.FeatureId));
                        }
                    }
                }
            }

            return false;
        }


        /// <summary>
        /// Reading ECU calibration input data for ECU control mode detection
        /// </summary>
        /// <param name="flags">Inherit the flags</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Dictionary<String, String>> ReadECUCalibrationParameters(BaseServices.Models.ReadWriteFlags flags)
        {
            // Builds a string map of controller state and calibration values. The state entry is
            // filled on the caller's thread, then the calibration reads run on a started task. The
            // two steps run one after the other, so the dictionary is never written by both at
            // once.
            String methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName), Applications.Core.LogLevel.INFO);

            Dictionary<String, String> result = new Dictionary<string, string>();
            GetECUStateParameters(ref result);
            await Task.Factory.StartNew(() => GetECUCalibrationParameters(ref result, flags));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "Dictionary<String, String>", Value = result }), Applications.Core.LogLevel.INFO);

            return result;
        }

        /// <summary>
        /// Adds the "SSM_VAL_Stateorder" entry as "Flash" when the boot-state probe reports true
        /// and "Diag" otherwise. An exception from the probe is logged and also yields "Diag", so
        /// for the fresh dictionary ReadECUCalibrationParameters passes, the entry is present even
        /// when the controller could not be read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetECUStateParameters(ref Dictionary<String, String> result)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "result", Value = result, Type = "Dictionary<String, String>" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            try
            {
                var state = IsControllerInBootState() ? "Flash" : "Diag";
                result.Add("SSM_VAL_Stateorder", state);
            }
            catch (Exception e)
            {
                result.Add("SSM_VAL_Stateorder", "Diag");
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Failed to get the SSM_VAL_Stateorder", LogClassName, methodName, null, null, e), Applications.Core.LogLevel.ERROR);
            }
        }

        /// <summary>
        /// Reading ECU calibration input data for ECU control mode detection
        /// </summary>
        /// <param name="result">Dictionary to populate</param>
        /// <param name="flags">Inherit the flags</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetECUCalibrationParameters(ref Dictionary<String, String> result, ReadWriteFlags flags)
        {
            // Reads a fixed list of eight parameter IDs in one Read call with the caller's flags
            // and updateCache set, then copies each successfully read parameter into the map under
            // its ID.
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "result", Value = result, Type = "Dictionary<String, String>" },
                        new Argument { Name = "flags", Value = flags, Type = "ReadWriteFlags" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            List<String> parameters = new List<String>() 
            { 
                    "@0473.0461",
                    "@00F035/SWK[3]SWLevel.quattroAntriebAktiv",
                    "@00F035/SWK[3]SWLevel.validityValueAllTL40.0",
                    "@00F035/SWK[3]SWLevel.validityValueAllTL40.1",
                    "@00F035/SWK[3]SWLevel.validityValueAllTL40.2",
                    "@00F035/SWK[3]SWLevel.validityValueAllTL40.3",
                    "@00F035/SWK[3]SWLevel.validityValueAllTL40.4",
                    "@00F035/SWK[3]SWLevel.validityValueAllTL40.5"
            };
            var parameterGroup = Read(parameters, flags, updateCache: true);
            // A null group adds nothing. The state entry already in the map stays, so the caller
            // still receives a dictionary, holding only that entry.
            if (parameterGroup == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "parameterGroup is null", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                return;
            }
            foreach (BaseServices.Models.IParameter parameter in parameterGroup)
            {
                // Parameters whose read did not succeed are skipped without a log entry, so the
                // returned map can hold fewer keys than were requested.
                if (parameter.ReadStatus.Status == Common.Status.SUCCESS)
                {
                    String dataValue = parameter.DisplayValue;
                    // VARIANT_COLL values are stored as their raw integer in decimal text rather
                    // than as the display value; a raw 3 becomes "3".
                    if (parameter.DataType == Common.ValueDataType.VARIANT_COLL)
                    {
                        dataValue = parameter.RawValueAs<int>().ToString();
                    }
                    // Dictionary.Add throws ArgumentException on a key that is already present, so
                    // each parameter ID must differ from the others and from the state entry's
                    // key.
                    result.Add(parameter.ID, dataValue);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName), Applications.Core.LogLevel.INFO);
        }
                        
        /// <summary>
        /// Decides compatibility from the caller's map and two controller reads, and always returns
        /// a result object whose ErrorCode carries the outcome. The caller's map is only tested for
        /// the "SWLevel.validityArea" key here; comparing its values is left to
        /// EvaluatePartNumberCompatibility.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "compatibilityCheckParameters", Value = compatibilityCheckParameters, Type = "Dictionary<string, string>" }
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            var validityparam = @"SWLevel.validityArea";
            ICalibrationCompatibilityCheckResultOM calibrationCompatibiltyCheckOutput = null;
            // Both controller parameters are read with updateCache set before the input map is
            // checked, so a null or incomplete map still costs two reads.
            var mainSWFamilyParam = Read(@"@0473.0461", BaseServices.Models.ReadWriteFlags.NONE, updateCache: true);
            var calPNParam = Read(@"@0185.0185", BaseServices.Models.ReadWriteFlags.NONE, updateCache: true);

            // A parameter counts as usable only when the read returned an object with SUCCESS
            // status; a null or failed read sends the decision to the next branch.
            bool isMainSwFamilyParamRead = mainSWFamilyParam != null && mainSWFamilyParam.ReadStatus.Status == Common.Status.SUCCESS;
            bool isCalPNParamRead = calPNParam != null && calPNParam.ReadStatus.Status == Common.Status.SUCCESS;

            // A null map and a map without the validity key both end with
            // CALIBRATION_COMPATIBILITY_CHECK_NO_INFORMATION_AVAILABLE.
            if (compatibilityCheckParameters != null)
            {
                if (compatibilityCheckParameters.ContainsKey(validityparam))
                {
                    // The main software family value takes priority. The part-number parameter is
                    // consulted only when the first read failed, not when its comparison fails, so
                    // a family mismatch gives NOT_FLASH even if the part number would match.
                    if (isMainSwFamilyParamRead)
                    {
                        if (EvaluatePartNumberCompatibility(mainSWFamilyParam, compatibilityCheckParameters))
                        {
                            calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.NONE };
                        }
                        else
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Missmatch in Part Number", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                            // On a mismatch, the failed-parameters map reports the controller's
                            // display value under the validity key, not the expected value from
                            // the input.
                            calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.CALIBRATION_COMPATIBILITY_CHECK_FAILED_NOT_FLASH, CalibrationCompatibilityCheckFailedParameters = new Dictionary<string, string>() { { validityparam, mainSWFamilyParam.DisplayValue } } };
                        }

                    }
                    else if (isCalPNParamRead)
                    {
                        if (EvaluatePartNumberCompatibility(calPNParam, compatibilityCheckParameters))
                        {
                            calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.NONE };
                        }
                        else
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Missmatch in Part Number", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                            calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.CALIBRATION_COMPATIBILITY_CHECK_FAILED_NOT_FLASH, CalibrationCompatibilityCheckFailedParameters = new Dictionary<string, string>() { { validityparam, calPNParam.DisplayValue } } };
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Calibration Compatibility Check Missing part number parameter", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                        // With the validity key present but neither controller parameter readable,
                        // the result is CALIBRATION_COMPATIBILITY_CHECK_NOT_IMPLEMENTED.
                        calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.CALIBRATION_COMPATIBILITY_CHECK_NOT_IMPLEMENTED };
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Calibration Compatibility Check not available", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                    calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.CALIBRATION_COMPATIBILITY_CHECK_NO_INFORMATION_AVAILABLE }; 
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.ERROR, "Calibration Compatibility Check parameters are null", LogClassName, methodName), Applications.Core.LogLevel.ERROR);
                calibrationCompatibiltyCheckOutput = new CalibrationCompatibilityCheckResultOM() { ErrorCode = (int)Common.Status.CALIBRATION_COMPATIBILITY_CHECK_NO_INFORMATION_AVAILABLE };
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO,CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "ICalibrationCompatibilityCheckResultOM", Value = calibrationCompatibiltyCheckOutput }), Applications.Core.LogLevel.INFO);
            // Every branch above assigns a new result object, so the method does not return null.
            return calibrationCompatibiltyCheckOutput ;
        }

        /// <summary>
        /// This override sends the extended-session request through the TELMERIO comm service instead
        /// of the base implementation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            String methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.INFO))
            {
                List<Argument> CArguments = new List<Argument>()
                    {
                        new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "short"}

                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.EnterMsg(), LogClassName, methodName, CArguments), Applications.Core.LogLevel.INFO);
            }
            // The comm service's result is returned as is, with the 2000 ms default timeout passed
            // through unchanged.
            bool bGoStatus = (CommService as TELMERIOCommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, CustomExceptionHandler.ExitMsg(), LogClassName, methodName, null, new ReturnValue { Type = "boolean", Value = bGoStatus }), Applications.Core.LogLevel.INFO);
            return bGoStatus;
        }
    }
}
