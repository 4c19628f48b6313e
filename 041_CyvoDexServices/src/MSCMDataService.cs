/*
 * Adapts the UDS data service to one controller family by splitting parameter reads by an id
 * prefix: ids without the prefix go through the base service, and their DIDs are read first, while
 * prefixed ids are read one at a time through a non-standard read. On top of these reads it builds
 * a calibration snapshot of controller state plus part number, checks a supplied part number
 * against a fixed table of allowed pairings, and merges freeze frame records from two reads.
 * Writes must pass the base rules first, then extra checks for two ids, with complex rules handed
 * to an evaluator that holds a reference back to this service. Session changes and status writes
 * reach the comm service only when CommService is of the matching concrete type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using EltaNia.Services;
using EltaNia.Services.ECUCalibration;

using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration;

using Common;
using Common.Models;

using CommServices.Services.Comms;

using MetadataServices.Metadata;
using MetadataServices.Models;

using CyvoDex.Rules;
using CyvoDex.Services.Comms;

using SimServices.Services.Comms;
using static Common.Status;

namespace CyvoDex.Services
{
    public class MSCMDataService : UDSDataService, IMSCMDataService, IEcuCalibrationDataService
    {
        /// <summary>
        /// Class tag passed to every log message built here; set once in the constructor.
        /// </summary>
        readonly String mClassName;
        /// <summary>
        /// Created in the constructor with this service, so it exists before any CanWrite call and
        /// can reach back into this service while it evaluates.
        /// </summary>
        private MSCMComplexRuleEvaluator MSCMSpecificRuleEvaluator;

        /// <summary>
        /// The base constructor runs first with the comm service, metadata service and unit group;
        /// the rule evaluator is built only afterwards, on the fully constructed base.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
		public MSCMDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup) : base(service, metadataService, unitGroup)
        {
            mClassName = "MSCMDataService";
            MSCMSpecificRuleEvaluator = new MSCMComplexRuleEvaluator(this);
        }

        #region Function region
        /// <summary>
        /// IsInitialized is set only after base.Initialize returns, so an exception from the base
        /// leaves the flag unset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            string functionName = "Initialize";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            base.Initialize(subSystemCommServices);
            // Set here rather than before the base call, so the flag never reports success for a
            // failed base initialization.
            IsInitialized = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
        }

        /// <summary>
        /// Builds one dictionary of strings on a thread pool task: the controller state entry comes
        /// first, then the successfully read calibration values keyed by parameter ID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public async Task<Dictionary<string, string>> ReadECUCalibrationParameters(ReadWriteFlags flags)
        {
            string functionName = "ReadECUCalibrationParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));
            
            // The reads are synchronous, so they are moved off the caller's thread; an exception
            // not caught inside, such as a duplicate key from Dictionary.Add, resurfaces at this
            // await.
            Dictionary<string, string> responses = await Task.Run(() =>
             {
                  Dictionary<string, string> result = new Dictionary<string, string>();
                  GetECUStateParameters(ref result);
                  GetECUCalibrationParameters(ref result, flags);
                  return result;
             });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = responses, Type = typeof(Dictionary<string, string>).Name }));
            return responses;
        }

        /// <summary>
        /// Always adds exactly one CurrentState entry: the not-application value when the
        /// controller reports boot state, otherwise the application value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetECUStateParameters(ref Dictionary<string, string> result)
        {
            string functionName = "GetECUStateParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            try
            {
                string currentStateValue = IsControllerInBootState() ? MSCMConstants.ECUStateNotApplication : MSCMConstants.ECUStateApplication;
                result.Add(MSCMConstants.CurrentState, currentStateValue);
            }
            catch (Exception ex)
            {
                result.Add(MSCMConstants.CurrentState, MSCMConstants.ECUStateApplication);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, exception: ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
        }

        /// <summary>
        /// Reads only the part number parameter and adds each successful result to the dictionary;
        /// failed reads are skipped, and a null group leaves the dictionary with only what the
        /// caller put in.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetECUCalibrationParameters(ref Dictionary<string, string> result, ReadWriteFlags flags)
        {
            string functionName = "GetECUCalibrationParameters";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            List<String> calibrationParameterIds = new List<String>()
            {
                MSCMConstants.PartNumberPID
            };

            // Resolves to this class's list Read override, which routes prefixed ids separately;
            // updateCache is passed as true.
            IParameterGroup readCalibrationCodesResult = Read(calibrationParameterIds, flags, true);
            if (readCalibrationCodesResult == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
                return;
            }

            foreach (IParameter param in readCalibrationCodesResult)
            {
                if (param.ReadStatus.Status == Success)
                {
                    string displayValue = param.DisplayValue;
                    // Signed integers use the raw value instead of the display text, so a raw
                    // value of -5 is stored as "-5" whatever display formatting the parameter
                    // carries.
                    if (param.DataType == ValueDataType.SignedInteger)
                    {
                        displayValue = param.RawValueAs<int>().ToString();
                    }
                    // Dictionary.Add throws if the group holds the same ID twice or an ID equal to
                    // an existing key.
                    result.Add(param.ID, displayValue);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
            return;
        }

        /// <summary>
        /// Returns an error-coded result rather than throwing. A null dictionary, or one without
        /// the speed part number key, gives CalibrationNotFound; a failed ECU ID read gives
        /// EcuCommunicationError; a value that matches no pairing gives CalibratonIncompatible; a
        /// match gives Success.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters)
        {
            string functionName = "CheckCalibrationCompatibility";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            string speedPartNumber = MSCMConstants.SpeedDataPartNumberPID;
            ICalibrationCompatibilityCheckResultOM compatibilityCheckResult = null;
            if (compatibilityCheckParameters != null)
            {
                // The allowed pairings: each key is a part number prefix the connected
                // controller's ID may start with, and each list holds the supplied part number
                // values accepted for it.
                var supportedMappings = new Dictionary<string, List<string>> { { MSCMConstants.SpeedDataPartNumberPID, new List<string> { MSCMConstants.DataMSCMSoftWareVersion, MSCMConstants.DRMSCMSoftWareVersion } }, { MSCMConstants.RRMSCMSoftWareVersion, new List<string> { MSCMConstants.RRR2MSCMSoftWareVersion, MSCMConstants.RR5MSCMSoftWareVersion } } };

                // A flags value of 0 sets no ReadWriteFlags, so this single-id read does not ask
                // for the cached value.
                IParameter readECUSWPartNo = Read(MSCMConstants.ECUID, 0, true);
                // The ECU is read before the supplied key is checked, so a communication failure
                // is reported as EcuCommunicationError even when the key is missing.
                if (readECUSWPartNo != null && readECUSWPartNo.ReadStatus.Status == Success)
                {
                    if (compatibilityCheckParameters.ContainsKey(speedPartNumber))
                    {
                        if (ValidateMappedSwAndHwPartNumber(compatibilityCheckParameters[speedPartNumber], supportedMappings, readECUSWPartNo.DisplayValue))
                        {
                            compatibilityCheckResult = new CalibrationCompatibilityCheckResultOM { ErrorCode = (int)Success };
                        }
                        else
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
                            compatibilityCheckResult = new CalibrationCompatibilityCheckResultOM { ErrorCode = (int)ErrorCodes.CalibratonIncompatible };
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
                        compatibilityCheckResult = new CalibrationCompatibilityCheckResultOM { ErrorCode = (int)ErrorCodes.CalibrationNotFound };
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
                    compatibilityCheckResult = new CalibrationCompatibilityCheckResultOM { ErrorCode = (int)ErrorCodes.EcuCommunicationError };
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
                // Returns straight away, so the Debug End log below is not written on this path.
                return new CalibrationCompatibilityCheckResultOM { ErrorCode = (int)ErrorCodes.CalibrationNotFound };
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = compatibilityCheckResult, Type = typeof(Rule).Name }));
            return compatibilityCheckResult;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            string functionName = "GotoExtendedDiagnosticSession";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));
            
            bool result;
            // The direct MSCM comm service is tried first, then the simulator; the timeout is passed
            // through unchanged to whichever service is used. The flashing system's raw CAN service
            // has no diagnostic session to change, so it gives false.
            var commService = CommService as MSCMCommService;
            if (commService != null)
            {
                result = commService.GotoExtendedDiagnosticSession(timeoutMilliSeconds);
            }
            else
            {
                // When CommService is neither type, the null-conditional gives null and the
                // comparison with true turns it into false.
                result = (CommService as SimCommService)?.GotoExtendedDiagnosticSession(timeoutMilliSeconds) == true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = result, Type = typeof(bool).Name }));
            return result;
        }

        /// <summary>
        /// Returns true when any single mapping entry both lists the supplied value and has a key
        /// that prefixes the connected part number, ignoring case. Example: a supplied value equal
        /// to DRMSCMSoftWareVersion matches only if the connected ID starts with the
        /// SpeedDataPartNumberPID text. Both conditions must hold in the same entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateMappedSwAndHwPartNumber(string speedPartNumber, Dictionary<string, List<string>> hardcodedSWPartNoMapping, string connectedSCMpartNumber)
        {
            string functionName = ".ValidateMappedSwAndHwPartNumber";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            bool isMuatchingFound = false;
            foreach (KeyValuePair<string, List<string>> pair in hardcodedSWPartNoMapping)
            {
                // The list lookup is exact and case-sensitive, while the prefix test ignores case.
                if ((pair.Value.Contains(speedPartNumber)) && connectedSCMpartNumber.StartsWith(pair.Key, StringComparison.InvariantCultureIgnoreCase))
                {
                    isMuatchingFound = true;
                    break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = isMuatchingFound, Type = typeof(bool).Name }));
            return isMuatchingFound;
        }

        /// <summary>
        /// Reads the freeze frame data.
        /// </summary>
        /// <param name="dTCValue">The d t c value.</param>
        /// <returns>List of DTC Freeze Frame data.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DTCFreezeFrameRecord> ReadAndMergeFreezeFrames(DTCValue dTCValue)
        {
            // Returns an empty list when CommService is not a UDS service or when anything throws,
            // null when both reads return null, and otherwise the records of the first read
            // followed by those of the second.
            string functionName = "ReadAndMergeFreezeFrames";
            List<Argument> Arguments = new List<Argument>()
            {
                new Argument
                {
                    Name   = "dTCValue", Value = dTCValue, Type = typeof(DTCValue).Name
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName, Arguments));
            
            try
            {
                var udsCommService = CommService as IUDSCommService;
                if (udsCommService == null)
                    return new List<DTCFreezeFrameRecord>();

                List<DTCFreezeFrameRecord> dataRecordIdAndParameters = new List<DTCFreezeFrameRecord>();

                // The two calls differ only in their second argument, 1 and then 2; either may
                // return null while the other still contributes records.
                Dictionary<int, List<ParameterValue>> frameFrame1 = udsCommService.ReadFreezeFrameData(dTCValue, 1);
                Dictionary<int, List<ParameterValue>> frameFrame2 = udsCommService.ReadFreezeFrameData(dTCValue, 2);

                // Null here, not an empty list, lets callers tell "no data from either read" apart
                // from a failure or a missing UDS service.
                if ((frameFrame1 == null) && (frameFrame2 == null))
                    return null;

                // Records are appended, not merged by key, so a record ID present in both reads
                // shows up twice in the result.
                AddFreezeFrameRecords(frameFrame1, dataRecordIdAndParameters);
                AddFreezeFrameRecords(frameFrame2, dataRecordIdAndParameters);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = dataRecordIdAndParameters, Type = typeof(DTCFreezeFrameRecord).Name }));
                return dataRecordIdAndParameters;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, exception: ex));
                return new List<DTCFreezeFrameRecord>();
            }
        }
        #endregion

        #region helper region
        /// <summary>
        /// Appends one DTCFreezeFrameRecord per dictionary entry with a non-empty parameter list; a
        /// null or empty source adds nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddFreezeFrameRecords(Dictionary<int, List<ParameterValue>> source, List<DTCFreezeFrameRecord> target)
        {
            string functionName = $"AddFreezeFrameRecords";
            List<Argument> Arguments = new List<Argument>()
            {
                new Argument
                {
                    Name   = "source", Value = source, Type = typeof(Dictionary<int, List<ParameterValue>>).Name
                },
                new Argument
                {
                    Name   = "target", Value = target, Type = typeof(List<DTCFreezeFrameRecord>).Name
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName, Arguments));
            
            if ((source == null) || (source.Count == 0))
                return;

            //Adding frame to the DTCFreezeFrameRecord model by iteratring though the recieved dictionary data
            foreach (KeyValuePair<int, List<ParameterValue>> record in source)
            {
                // Entries with no parameters are dropped, so the target never holds a record with
                // an empty DataItems list.
                if ((record.Value == null) || (record.Value.Count == 0))
                    continue;

                DTCFreezeFrameRecord dataRecordIdAndParameter = new DTCFreezeFrameRecord
                {
                    RecordId = record.Key,
                    DataItems = new List<IParameter>()
                };

                foreach (ParameterValue parameter in record.Value)
                {
                    // Each raw value is paired with its metadata by parameter ID to build the
                    // IParameter stored in the record.
                    ParameterProperties pr = GetProperties(parameter.Id);
                    IParameter parameterData = BuildDisposableParameter(pr, parameter);
                    dataRecordIdAndParameter.DataItems.Add(parameterData);
                }

                target.Add(dataRecordIdAndParameter);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName));
        }

        /// <summary>
        /// Passes the merged records through unchanged, including a null result, which returns
        /// without the End log; any exception becomes an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<DTCFreezeFrameRecord> ReadFFData(DTCValue dTCValue)
        {
            // This initial empty list is always replaced by the merged result or by an early
            // return.
            List<DTCFreezeFrameRecord> ffsDataList = new List<DTCFreezeFrameRecord>();

            string functionName = $"ReadFFData";
            List<Argument> Arguments = new List<Argument>()
            {
                new Argument
                {
                    Name   = "dTCValue", Value = dTCValue, Type = typeof(DTCValue).Name
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName, Arguments));
            try
            {
                ffsDataList = ReadAndMergeFreezeFrames(dTCValue);
                if (ffsDataList == null)
                    return null;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, exception: ex));
                return new List<DTCFreezeFrameRecord>();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = ffsDataList, Type = typeof(DTCFreezeFrameRecord).Name }));
            return ffsDataList;
        }

        /// <summary>
        /// Read in three passes: the distinct DIDs behind the standard ids, then the standard ids,
        /// whose group becomes the result, then each prefixed id one at a time. Prefixed ids that
        /// come back null or unsuccessful are added to failedParameters, and a cancellation is
        /// checked after each one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ref List<string> failedParameters, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default)
        {
            string functionName = $"Read";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            // Ids without the prefix are treated as standard and go through the base read.
            List<string> standardParameters = ids.Where(item => !item.StartsWith(MSCMConstants.MSCMSpecificIdPrefix)).ToList();
            List<string> mSCMSpecificParameters = new List<string>();

            foreach (string id in standardParameters)
            {
                // Ids with no properties contribute no DID; a DID shared by several ids is listed
                // once.
                ParameterProperties pr = GetProperties(id);
                if (pr != null)
                {
                    if (!mSCMSpecificParameters.Contains(pr.DID))
                        mSCMSpecificParameters.Add(pr.DID);
                }
            }

            // The returned group is discarded; this call has an effect only through base.Read
            // itself, with updateCache and the shared failedParameters list passed through.
            base.Read(mSCMSpecificParameters, ref failedParameters, flags, updateCache, cancellationToken);

            IParameterGroup result = base.Read(standardParameters, ref failedParameters, flags, updateCache, cancellationToken);
            List<string> notPrefetchedNssIds = ids.FindAll(item => item.StartsWith(MSCMConstants.MSCMSpecificIdPrefix)).ToList();

            foreach (string id in notPrefetchedNssIds)
            {
                ParameterProperties pr = GetProperties(id);
                // Non-standard reads are added to the base result group, so the caller gets one
                // group covering both kinds of id.
                IParameter parameter = InternalReadNonStandardParameter(pr, flags);
                if (parameter != null)
                    if (parameter.ReadStatus.Status == Success)
                        result.Add(parameter);
                    else
                        failedParameters.Add(id);
                else
                    failedParameters.Add(id);

                // Throwing here abandons the result built so far, so a cancelled call returns no
                // parameters.
                if (cancellationToken.IsCancellationRequested)
                    cancellationToken.ThrowIfCancellationRequested();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = result, Type = typeof(IParameterGroup).Name }));
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = default)
        {
            // The list read (FnP) takes the prefix-specific ids through the single read below, as
            // the ref overload does; the base reads only the standard ids (it would send every id
            // to the controller). The ref overload reaches this one with standard ids only.
            IParameterGroup result = base.Read(ids.Where(item => !item.StartsWith(MSCMConstants.MSCMSpecificIdPrefix)).ToList(), flags, updateCache, cancellationToken);
            // Each prefixed id goes through the single-id Read below, and null results are left
            // out of the group.
            foreach (IParameter parameter in ids.Where(item => item.StartsWith(MSCMConstants.MSCMSpecificIdPrefix)).Select(id => Read(id, flags, updateCache)).Where(p => p != null))
                result.Add(parameter);
            return result;
        }

        /// <summary>
        /// Three paths. A prefixed id is read through the non-standard path and returned at once.
        /// An id containing "-UF0F" first has its DID read through the base, unless ReadFromCache
        /// is set. Every other id then goes to the base read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            string functionName = $"Read";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            // This path skips the base read entirely, so nothing from it reaches the base service.
            if (id.StartsWith(MSCMConstants.MSCMSpecificIdPrefix))
            {
                ParameterProperties protocol = GetProperties(id);
                IParameter parameter = InternalReadNonStandardParameter(protocol, flags);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Type = typeof(IParameter).Name, Value = parameter }));
                return parameter;
            }
            // The DID read's result is not kept; only the base read below supplies the returned
            // parameter.
            if(id.Contains("-UF0F") && !flags.HasFlag(ReadWriteFlags.ReadFromCache))
            {
                ParameterProperties pr = GetProperties(id);
                if (pr != null)
                    base.Read(pr.DID, flags, true);
            }

            // updateCache is passed as true here whatever the caller supplied.
            IParameter result = base.Read(id, flags, true);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = result, Type = typeof(IParameter).Name }));
            return result;
        }

        /// <summary>
        /// Returns whatever MSCMCommService.WriteStatusValueParameter returns, or null when
        /// CommService is another type or the call throws, so callers must handle null as well as a
        /// list of failed IDs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> WriteStatusValueParameter(Dictionary<string, byte[]> values)
        {
            string functionName = "WriteStatusValueParameter";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName));

            List<string> failedTestIDs = null;
            try
            {
                MSCMCommService mssCommService = this.CommService as MSCMCommService;
                if (mssCommService != null)
                {
                    failedTestIDs = mssCommService.WriteStatusValueParameter(values);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, exception: ex));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Value = failedTestIDs, Type = typeof(List<string>).Name }));
            return failedTestIDs;
        }

        /// <summary>
        /// Returns true unconditionally for this service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool DisplaySPNFMIReadFromECU()
        {
            return true;
        }

        /// <summary>
        /// The base rules are evaluated first, and the extra checks run only when the base result
        /// is non-null and not blocking. The immobilizer id is blocked when the matching
        /// enumeration entry has key 0. The hardware part number id is blocked as invalid input
        /// when its text is shorter than BitLength / 8, or by the first of its named rules that
        /// blocks. Otherwise the base result is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RuleEvaluationResult CanWrite(string id, object value)
        {
            string functionName = $"CanWrite";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> Arguments = new List<Argument>()
                {
                    new Argument { Name = "id", Value = id, Type = typeof(string).Name },
                    new Argument { Name = "value", Value = value, Type = typeof(object).Name }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName, Arguments));
            }

            RuleEvaluationResult rstResult = base.CanWrite(id, value);

            if ((rstResult != null) && (rstResult.IsBlocking == false))
            {
                if (id.Equals(MSCMConstants.Immobilizer))
                {
                    //Writing to Immoblizer should only allow to write if Eabled
                    if (Parameters.Find(MSCMConstants.Immobilizer).PossibleEnumerations.FirstOrDefault(e => (e.Value == value.ToString())).Key == 0)
                    {
                        // This blocking result sets no BlockingRuleType and returns without the
                        // End log.
                        return new RuleEvaluationResult { IsBlocking = true };
                    }
                }
                
                if (id.Equals(MSCMConstants.HardwarePartNumber))
                {
                    ParameterProperties id_Protocol = GetProperties(id);
                    List<Rule> rules = new List<Rule>();
                    if (id_Protocol != null && rstResult.IsBlocking == false)
                    {
                        // Integer division: with a BitLength of 84, 84 / 8 = 10, so a 9-character
                        // value is rejected and a value of 10 or more characters passes this
                        // check.
                        if (value.ToString().Length<(id_Protocol.BitLength/8))
                        {
                            //Given value is invalid since the length of value is not as expected
                            rstResult = new RuleEvaluationResult(){ IsBlocking = true, BlockingRuleType = BlockingRuleType.InvalidInput};
                            return rstResult;
                        }

                        if (id_Protocol.Rules != null)
                        {
                            foreach (string rulname in id_Protocol.Rules)
                            {
                                // Rule names that do not resolve to a Rule are skipped rather than
                                // treated as blocking.
                                Rule rl = GetRule(rulname) as Rule;
                                if (rl != null)
                                    rules.Add(rl);
                            }

                            if (rules.Count > 0)
                            {
                                foreach (Rule rl in rules)
                                {
                                    // Rules are evaluated in the order the names are listed and
                                    // always with UseCache, and the first blocking result ends the
                                    // loop.
                                    RuleEvaluationResult cc = EvaluateComplexRule(rl, ReadWriteFlags.UseCache, value);

                                    if (cc.IsBlocking)
                                    {
                                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Type = typeof(RuleEvaluationResult).Name, Value = cc }));
                                        return cc;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Type = typeof(RuleEvaluationResult).Name, Value = rstResult }));
            return rstResult;
        }

        /// <summary>
        /// Hands the rule, flags and candidate value to the evaluator created in the constructor
        /// and returns its result unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        RuleEvaluationResult EvaluateComplexRule(Rule rule, ReadWriteFlags useCached, object value)
        {
            string functionName = $"EvaluateComplexRule";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> Arguments = new List<Argument>()
                {
                    new Argument { Name = "rule", Value = rule, Type = typeof(Rule).Name },
                    new Argument { Name = "useCached", Value = useCached, Type = typeof(bool).Name }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} Begin", mClassName, functionName, Arguments));
            }
            RuleEvaluationResult result = MSCMSpecificRuleEvaluator.Evaluate(rule, useCached, value);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, $"{MethodBase.GetCurrentMethod()} End", mClassName, functionName, returnValue: new ReturnValue { Type = typeof(RuleEvaluationResult).Name, Value = result }));
            return result;
        }

        #endregion
    }
}
