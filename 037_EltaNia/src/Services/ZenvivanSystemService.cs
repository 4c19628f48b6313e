/*
 * Reads diagnostic session parameters and fault codes from a controller and wraps them in result
 * objects whose status is Success, PartiallySuccess or Failure. Both parameter methods follow the
 * same path: flatten pipe-separated ids with SplitParameterIds, run the blocking data-service read
 * on the thread pool, log any ids that came back with no value, then pick a status by comparing
 * counts. Each method logs a start and an end entry. Exceptions in the parameter methods are
 * logged and swallowed, so callers always get a result object.
 */
namespace EltaNia.Services
{
    using EltaNia.Models.Feature;
    using EltaNia.Models.Feature.DiagSession;
    using EltaNia.Models.Metadata;
    using BaseServices.Models;
    using BaseServices.Services;
    using CommServices.Services.Comms;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Threading.Tasks;

    /// <summary>
    /// Provides extended system-level services for diagnostic operations.
    /// Adds functionality such as reading OTA (Over-the-Air) diagnostic session parameters,
    /// parsing UDS parameter identifiers, and basic error/fault code readouts.
    /// </summary>
    public class ZenvivanSystemService : SystemService
    {
        /// <summary>
        /// Module label passed to every log entry this class writes, so all of its entries share
        /// one source name.
        /// </summary>
        private readonly string _moduleName;

        /// <summary>
        /// Initializes a new instance of the <see cref="ZenvivanSystemService"/> class.
        /// </summary>
        /// <param name="commService">The communication service instance.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZenvivanSystemService(ICommService commService)
            : base(commService)
        {
            _moduleName = Common.Utils.ModuleUtils.GetModuleName(NexDocConstants.LogZenvivan_CyveVo_ZenvivanSystemService);
        }

        /// <summary>
        /// Picks up only the mentioned parameters from the metadata, reads the data and populates into a group for live reading
        /// </summary>
        /// <param name="dataService">Data Service instance.</param>
        /// <param name="commService">Communication service instance</param>
        /// <returns>Parameter group containing diag-parameters</returns>
        public async Task<DiagParamsReadResult> GetDiagnosticSessionParameters(
            ICommService commService = null,
            IDataService dataService = null)
        {
            // Falls back to the data service held by the base class when the caller passes none.
            if (dataService == null)
            {
                dataService = _dataService;
            }

            // Likewise falls back to the base class communication service. Its MetadataService
            // supplies the parameter list read below.
            if (commService == null)
            {
                commService = _commService;
            }

            const string EVENT = NexDocConstants.LogInfoEvent_GetDiagnosticSessionParameters;

            
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, NexDocConstants.LogInfoMode_Start, _moduleName, EVENT, null, null, null), Applications.Core.LogLevel.Debug);

            // Starts as Failure, so a missing metadata entry or an exception before a read leaves
            // the caller with a Failure result and no Parameters.
            DiagParamsReadResult returnValue = new DiagParamsReadResult() { Status = ReadStatus.Failure };
            try
            {
                // Filled by the data service through the ref argument. This method does not copy
                // it into the result, unlike GetOTADiagnosticSessionParameters.
                List<string> failedParameters = null;
                var metadata = commService.MetadataService.SystemMetadata.GetFeatureMetadata<UDSParametersMetadata>(NexDocConstants.UDSParameters);

                if (metadata != null)
                {
                    // Metadata entries may hold alternatives joined by '|'. Every alternative is
                    // requested, so the read list can be longer than metadata.Parameters.
                    var parameters = SplitParameterIds(metadata.Parameters);
                    // Task.Run moves the synchronous read off the calling thread. The lambda can
                    // pass failedParameters by ref because it is a captured local.
                    IParameterGroup parameterGroup = await System.Threading.Tasks.Task.Run(() => {
                                return dataService.Read(parameters, ref failedParameters, ReadWriteFlags.Save, true, default); });

                    LogMissingParameters(parameterGroup, metadata.Parameters, EVENT);
                    // Compares against the unsplit metadata count. For example, entries ["A|B",
                    // "C"] split into A, B and C. If the controller returns only A and C, the
                    // count of 2 equals 2 and the result is Success.
                    if (parameterGroup.Count == metadata.Parameters.Count())
                    {
                        returnValue = new DiagParamsReadResult()
                        {
                            Parameters = parameterGroup,
                            Status = ReadStatus.Success
                        };
                    }
                    else if (parameterGroup != null && parameterGroup.Count() > 0)
                    {
                        // Some values were read but not as many as there are metadata entries, so
                        // the group is returned with a partial status.
                        returnValue = new DiagParamsReadResult()
                        {
                            Parameters = parameterGroup,
                            Status = ReadStatus.PartiallySuccess
                        };
                    }
                    else
                    {
                        // Nothing was read. The group is still attached so the caller receives the
                        // object the data service returned.
                        returnValue = new DiagParamsReadResult()
                        {
                            Parameters = parameterGroup,
                            Status = ReadStatus.Failure
                        };
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Any failure, including one thrown by the read, is logged here and returnValue
                // keeps whatever it held when the exception was thrown.
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, NexDocConstants.LogInfoMode_Exception, _moduleName, EVENT, null, null, ex), Applications.Core.LogLevel.Error);
            }

            // Logs the end of the call with the result and its type name, on both the success and
            // the exception path.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, NexDocConstants.LogInfoMode_End, _moduleName, EVENT, null, new Common.Models.ReturnValue() { Type = Common.Models.Conversions.GetFriendlyTypeName(returnValue.GetType()), Value = returnValue }, null), Applications.Core.LogLevel.Debug);
            return returnValue;
        }

        /// <summary>
        /// Retreive the diagnostic session paramters specified in the list.
        /// </summary>
        /// <param name="parameterIds">The parameters to read.</param>
        /// <param name="dataService">The data service to use for the reads.</param>
        /// <returns>The values read.</returns>
        public async Task<DiagParamsReadResult> GetOTADiagnosticSessionParameters(List<string> parameterIds, IDataService dataService = null)
        {
            // Uses the base class data service when the caller passes none.
            if (dataService == null)
            {
                dataService = _dataService;
            }

            const string EVENT = NexDocConstants.LogInfoEvent_GetOTADiagnosticSessionParameters;

            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg( Applications.Core.LogLevel.Debug, NexDocConstants.LogInfoMode_Start, _moduleName, EVENT, null, null, null ), Applications.Core.LogLevel.Debug);

            // Stays Failure if the read throws or returns null.
            DiagParamsReadResult returnValue = new DiagParamsReadResult() { Status = ReadStatus.Failure };
            try
            {
                // Ids come from the caller here rather than from metadata, but they are flattened
                // the same way.
                var parameters = SplitParameterIds(parameterIds);

                // Unlike the metadata-driven method, this list is passed back to the caller in
                // FailedParams on every non-null outcome.
                List<string> failedParams = null;
                IParameterGroup parameterGroup = await System.Threading.Tasks.Task.Run(() => {
                            return dataService.Read(parameters, ref failedParams, ReadWriteFlags.Save, true, default); });

                // A null group skips logging and status selection, so the initial Failure result
                // is returned.
                if (parameterGroup != null)
                {
                    LogMissingParameters(parameterGroup, parameterIds, EVENT);
                    // Full success means one read value per caller-supplied id, with the count
                    // taken before splitting.
                    if (parameterGroup.Count == parameterIds.Count())
                    {
                        returnValue = new DiagParamsReadResult()
                        {
                            Parameters = parameterGroup,
                            FailedParams = failedParams,
                            Status = ReadStatus.Success
                        };
                    }
                    else if (parameterGroup.Count() == 0)
                    {
                        // An empty group is a Failure even though the read itself returned without
                        // error.
                        returnValue = new DiagParamsReadResult()
                        {
                            Parameters = parameterGroup,
                            FailedParams = failedParams,
                            Status = ReadStatus.Failure
                        };
                    }
                    else
                    {
                        // Any count between zero and the full count is reported as partial.
                        returnValue = new DiagParamsReadResult()
                        {
                            Parameters = parameterGroup,
                            FailedParams = failedParams,
                            Status = ReadStatus.PartiallySuccess
                        };
                    }
                }
            }
            catch (System.Exception ex)
            {
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg( Applications.Core.LogLevel.Error, NexDocConstants.LogInfoMode_Exception, _moduleName, EVENT, null, null, ex), Applications.Core.LogLevel.Error);
            }

            // Logs the final result once, whichever branch produced it.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg( Applications.Core.LogLevel.Debug, NexDocConstants.LogInfoMode_End, _moduleName, EVENT, null, new Common.Models.ReturnValue() { Type = Common.Models.Conversions.GetFriendlyTypeName(returnValue.GetType()), Value = returnValue }, null), Applications.Core.LogLevel.Debug);
            return returnValue;
        }

        /// <summary>
        /// Read fault codes from the controller and populates into a list for list reading.
        /// </summary>
        /// <param name="dtcService">The DTC reader service.</param>
        /// <returns>Encapsulate the list of DTCs</returns>
        public async Task<FaultsReadResult> GetFaults(IDTCService dtcService)
        {
            // The DTC read runs on the thread pool. There is no try/catch here, so exceptions from
            // ReadDTCs surface to the awaiting caller.
            List<DTCElement> parameterGroup = await System.Threading.Tasks.Task.Run(() => {
                        return dtcService.ReadDTCs(); });

            // Only a non-empty list counts as Success. Both null and an empty list map to Failure,
            // and this method never reports PartiallySuccess.
            return new FaultsReadResult()
            {
                DTCs = parameterGroup,
                Status = parameterGroup == null ? ReadStatus.Failure : (parameterGroup.Count > 0 ? ReadStatus.Success : ReadStatus.Failure)
            };
        }

        /// <summary>
        /// Extracts the individual parameters from the metadata which contains '|'.For eg UDS_DDEC_SRC_DATA_RATE_WRITE_ONLY|UDS_DDEC_SRC_DATA_RATE_WRITE_ONLY_C1 ------------- ------------------------------------ becomes UDS_DDEC_SRC_DATA_RATE_WRITE_ONLY and UDS_DDEC_SRC_DATA_RATE_WRITE_ONLY_C1
        /// </summary>
        /// <param name="lstParameters">List of parameters from the metadata which lies between RxGetDiagSessionMinInterval and RxGetDiagSessionMaxInterval</param>
        /// <returns>List of individual parameters</returns>
        private List<string> SplitParameterIds(List<string> lstParameters)
        {
            // Output list keeps the input order, with each pipe-joined entry expanded in place.
            List<string> idsForReading = new List<string>();

            foreach (string parameterId in lstParameters)
            {
                if (parameterId.Contains("|"))
                {
                    // RemoveEmptyEntries drops blanks, so "A||B" gives A and B, and a lone "|"
                    // adds nothing.
                    idsForReading.AddRange(parameterId.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries).ToList());
                }
                else
                {
                    // Ids without a pipe are copied unchanged, including an empty string.
                    idsForReading.Add(parameterId);
                }
            }

            return idsForReading;
        }

        /// <summary>
        /// Logs the missing parameters from CANBUS read of parameters
        /// </summary>
        /// <param name="group"></param>
        /// <param name="parameterIds"></param>
        /// <param name="event"></param>
        private void LogMissingParameters(IParameterGroup group, List<string> parameterIds, string @event)
        {
            // Collects the original, unsplit ids so the log entry matches what the caller or
            // metadata asked for.
            List<string> missingParameters = new List<string>();
            foreach (string parameterId in parameterIds)
            {
                if (parameterId.Contains("|"))
                {
                    // For a pipe-joined entry, one returned alternative is enough. The entry
                    // counts as missing only if none of its alternatives appears in the group.
                    bool noneFound = true;
                    foreach (string alternativeId in parameterId.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries).ToList<string>())
                    {
                        // The loop stops at the first alternative found in the group.
                        if (group.Any(parameter => parameter.ID == alternativeId))
                        {
                            noneFound = false;
                            break;
                        }
                    }
                    if (noneFound)
                    {
                        // The whole pipe-joined string is recorded, not the individual
                        // alternatives.
                        missingParameters.Add(parameterId);
                    }
                }
                else if (!group.Any(parameter => parameter.ID == parameterId))
                {
                    // A plain id is missing when no parameter in the group has that exact ID.
                    missingParameters.Add(parameterId);
                }
            }
            // Nothing is logged when every id or alternative set was found.
            if (missingParameters.Count > 0)
            {
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(
                                                            Applications.Core.LogLevel.Debug,
                                                            NexDocConstants.LogInfo_FollowingParametersFailedToRead,
                                                            _moduleName, @event,
                                                                new List<Common.Models.Argument>
                                                                {
                                                                     new Common.Models.Argument()
                                                                     {
                                                                         // The missing ids are logged as a single list
                                                                         // argument under the shared argument-list name.
                                                                         Name = NexDocConstants.LogArgumentList,
                                                                         Type = Common.Utils.ReflectionUtils.GetFriendlyListTypeName(typeof(List<string>)),
                                                                         Value = missingParameters
                                                                     }
                                                                }, null, null), Applications.Core.LogLevel.Debug);
            }
        }
    }
}
