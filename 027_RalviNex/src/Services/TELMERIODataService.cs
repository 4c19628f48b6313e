using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MetadataServices.Metadata;
using CommServices.Services.Comms;
using BaseServices.Models;
using BaseServices.Services;
using EltaNia.Services;
using EltaNia.Models;
using EltaNia.Models.Rules;
using Common;
using Common.Models;
using RalviNex.Rules;
using RalviNex.Helper;
using Applications.Core;
using EltaNia.Services.Comms;
using CommServices.Models;
using RalviNex.Models;
using BaseServices.Services.ECUFlashing.DataServices;
using System.Reflection;

namespace RalviNex.Services
{
    public partial class TELMERIODataService : AcceleraUDSDataService, IOTISDataService, IUDSReflashDataService, IEcuCalibrationDataService
    {
        private const string LogClassName = nameof(TELMERIODataService);
        private const string _Component = nameof(TELMERIODataService);
        private const string ENTRY = "Entry", EXIT = "Exit", CATCH = "Exception";
        private NonStdParameterHelper NonStdHelper => NonStdParameterHelper;
        // MLS parameter and routine ids kept under hidden names: placeholders made from the names.
        private const string j8ZZEJSJy = nameof(j8ZZEJSJy), PUIEJgveK = nameof(PUIEJgveK), qVrQtVbSU = nameof(qVrQtVbSU), P5gXXX81v = nameof(P5gXXX81v), yCY01bWmP = nameof(yCY01bWmP);
        // UDS RequestDownload formats of the block transfer: no compression or encryption, 4-byte address and size.
        private const byte ECUAddress = 0x00, DownloadMethod = 0x44;
        private static class MessageType { internal const string Start = "Start", Complete = "Complete", Exception = "Exception"; }
        private static class ECUActions { internal const string TESTCONNECTION = "TESTCONNECTION"; }
        private enum ErrorList { NoError }

        /// <summary>Writes each id with the value; true when every write succeeded.</summary>
        private bool? Write(List<string> ids, object value, ReadWriteFlags flags) => ids.All(id => string.IsNullOrWhiteSpace(Write(id, value, flags)));

        /// <summary>Sends one tester present and reports it to the caller once sent.</summary>
        private void StartTesterPresent(Action onSent)
        {
            if ((CommService as UDSCommService)?.SendTesterPresent(false) == true)
            {
                onSent();
            }
        }

        /// <summary>Goes to the bootloader and erases the given memory range.</summary>
        private bool GotoBootLoaderAndClearMemory(int retryDelayMilliSeconds, int retryCount, ulong memoryAddress, ulong memorySize)
        {
            for (int attempt = 0; attempt <= retryCount; attempt++)
            {
                if (GoToBootloaderState(retryCount) && EraseMemory(memoryAddress, memorySize))
                {
                    return true;
                }
                Thread.Sleep(retryDelayMilliSeconds);
            }
            return false;
        }

        /// <summary>The cached parameter that holds a module's download data (or feature ids).</summary>
        private Parameter GetParameterByModuleId(int moduleId, bool featureSegment) =>
            Read((featureSegment ? "FEATURE_MODULE_" : "BL_MODULE_") + moduleId, ReadWriteFlags.None, true) as Parameter;
        private string ClassName;
        private readonly string PreboardCheckShotSolid = "0800,080A,084A";
        private readonly string PreboardCheckShotHollow = "0450,046E";
        private readonly string PerspectiveShotSan = "0000";
        private readonly string ReferenceDot_G4X = "0800,080A,084A,0450,046E";
        private readonly string ReferenceDot_Default;
        private readonly byte bcmStatusBitPosition;
        private readonly byte trackingShotSolidStatusBitPosition = 68;
        private readonly RalviNex.Helper.NonStdParameterHelper NonStdParameterHelper;

        /// <summary>
        /// NoInlining keeps each method as its own frame, so MethodBase.GetCurrentMethod reports
        /// this method's name for logging and not its caller's.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public TELMERIODataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup, ZenvivanSystemMetadataService systemMetadataService)
            : base(service, metadataService, unitGroup, systemMetadataService)
        {
            // The declaring type's name is captured once and used as the class name in every log
            // message of this partial class.
            this.ClassName = MethodBase.GetCurrentMethod().DeclaringType.Name;
            // The helper receives this service, so non-standard reads go back through this
            // instance's comms and cache.
            NonStdParameterHelper = new NonStdParameterHelper(this);
        }

        #region IDataService implementation

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName));
            // IsInitialized is cleared first, so the service reads as not ready while base
            // initialization runs and the security collections are rebuilt. Calling Initialize
            // again resets all unlocked and locked security domains to empty.
            IsInitialized = false;
            base.Initialize(subSystemCommServices);
            // CommService.Controller must be set by base.Initialize before this point. The
            // supported ids come from the TELMERIO system metadata for that system id.
            var systemID = CommService.Controller.SystemId;
            _supportedTISIDs = MetadataService.SystemMetadata.GetSystemMetadata<TELMERIOSystemMetadata>(systemID).SupportedFITSs;
            _unLockedSecurityDomainsPasswordDictionary = new Dictionary<SecurityDomain, string>();
            _lockedSecurityDomains = new List<SecurityDomain>();
            _supportedPasswordTypesList = new List<SecurityDomain>();
            _enabledPasswordTypesList = new List<SecurityDomain>();
            IsInitialized = true;
            // The complex rule evaluator is created after IsInitialized is set, and
            // CheckServiceReadRules relies on it through EvaluateComplexRule. A complex rule
            // evaluated before Initialize has run would find it null.
            _complexRuleEvaluator = new TELMERIOComplexRuleEvaluator(this);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool CheckServiceReadRules(string did, ref string blockingRule)
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            // Building the argument list costs allocations, so it is only done when debug logging
            // is enabled. The exit messages are written whether or not debug is on.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var logArgs = new List<Argument>
                {
                    new Argument { Name = "did", Value = did, Type = Constants.STRING_TYPE_NAME},
                    new Argument { Name = "blockingRule", Value = blockingRule, Type = Constants.STRING_TYPE_NAME}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName, logArgs));
            }
            // Stays false when the parameter has no properties, has a null or empty rule list, or
            // when none of its rule ids resolves to a READ rule of type SIMPLE or COMPLEX that blocks. Write
            // rules are always skipped here.
            var blocked = false;
            var props = (TELMERIOParameterProperties)GetProperties(did);
            if (props != null && props.Rules != null && props.Rules.Count > 0)
            {
                foreach (var currentRuleId in props.Rules)
                {
                    // A rule id that GetRule cannot resolve returns null and is skipped without
                    // blocking, so a missing rule definition never blocks a read.
                    var cRule = GetRule(currentRuleId); // Find the rule based on the reference
                    if (cRule != null)
                    {
                        // check if this is a service read rule and the simple rule type
                        if (cRule.RuleAccessType == RuleAccessType.READ && cRule.Type == RuleType.SIMPLE)
                        {
                            var reason = "";
                            // A simple read rule that evaluates true blocks the read. The rule's
                            // id is written to blockingRule and the method returns at once, so the
                            // rules later in the list are not checked. A rule that evaluates false
                            // moves on to the next rule id.
                            if (!EvaluateSimpleRule((SimpleRule)cRule, ReadWriteFlags.Cached, ref reason)) continue;
                            blockingRule = currentRuleId;
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = Constants.BOOLEAN_TYPE_NAME, Value = true }));
                            return true;
                        }

                        // check if this is a service read rule and the complex rule type
                        if (cRule.RuleAccessType == RuleAccessType.READ && cRule.Type == RuleType.COMPLEX)
                        {
                            // Complex rules are evaluated against cached values
                            // (ReadWriteFlags.Cached). Checking whether a parameter may be read
                            // does not itself start a fresh read from the controller.
                            var ruleEvaluationResult = EvaluateComplexRule((ComplexRule)cRule, ReadWriteFlags.Cached);
                            if (ruleEvaluationResult.IsBlocking)
                            {
                                blockingRule = currentRuleId;
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = Constants.BOOLEAN_TYPE_NAME, Value = true }));
                                return true;
                            }
                            else
                            {
                                continue;
                            }
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = Constants.BOOLEAN_TYPE_NAME, Value = blocked }));
            return blocked;
        }
        /// <summary>
        /// Evaluates a Complex ZenvivanRule
        /// </summary>
        /// <param name="rule">Rule being evaluated.</param>
        /// <param name="useCached">Used cached or refresh values.</param>
        /// <returns>The result of the rule evaluation.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private RuleEvaluationResult EvaluateComplexRule(ComplexRule rule, ReadWriteFlags useCached)
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var logArgs = new List<Argument>
                {
                    new Argument { Name = "rule", Value = rule, Type = "EltaNia.Models.Rules.ComplexRule"},
                    new Argument {Name="useCached", Value=useCached, Type="BaseServices.Models.ReadWriteFlags"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName, logArgs));
            }
            // The evaluator alone decides whether a complex rule blocks. This wrapper only adds
            // entry and exit logging.
            var ruleEvaluationResult = _complexRuleEvaluator.Evaluate(rule, useCached);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = "Common.Models.RuleEvaluationResult", Value = ruleEvaluationResult }));
            return ruleEvaluationResult;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var logArgs = new List<Argument>
                {
                    new Argument { Name = "accessLevel", Value = accessLevel, Type = "Common.SecurityAccessLevel"},
                    new Argument { Name = "timeoutMilliSeconds", Value = timeoutMilliSeconds, Type = "System.Int16"},
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName, logArgs));
            }
            var result = false;
            // If CommService does not implement IOTISCommService, security is never enabled and
            // false is returned.
            var commService = CommService as IOTISCommService;
            if (commService != null)
            {
                result = commService.EnableSecurity(accessLevel, timeoutMilliSeconds);
                if (result)
                {
                    // Unprotected needs no password. For every other level, the default-password
                    // validation runs only after EnableSecurity has succeeded. Its result does not
                    // change the value returned.
                    if (accessLevel != SecurityAccessLevel.Unprotected)
                    {
                        commService.ValidateWithDefaultPassword();
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = Constants.BOOLEAN_TYPE_NAME, Value = result }));
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override List<String> GetKeyCycleTimeParameterDIDs()
        {
            // The parameter ids for key-start and key-end cycle time, always returned in that
            // order.
            return new List<String>() { Constants.KEYSTART_CYCLETIME, Constants.KEYEND_CYCLETIME };
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override ErrorCodes CheckWritePreconditions()
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName));
            var rValue = ErrorCodes.NoError;
            try
            {
                string routineControlDid = Constants.ROUTINE_MAX_FRAMERATE;
                // Reads the frame-rate routine parameter directly with no flags, updating the
                // cache, rather than using a possibly old cached value. This check decides whether
                // writing or programming may go ahead.
                IParameter parameter = Read(routineControlDid, ReadWriteFlags.None, true);
                if (parameter != null)
                {
                    // A successful read with a positive rate means the measurement routine is
                    // still running, and the write is refused. A failed read status or a rate of
                    // 0.0 leaves NoError.
                    if (parameter.ReadStatus.Status == Status.OK && parameter.RawValueAs<double>() > 0.0)
                    {
                        rValue = ErrorCodes.DueToCameraError;
                    }
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, Constants.ExceptionThrownWithMsg, ClassName, sourceMethodName, null, null, e));
                // Any exception during the check fails closed with FailedToReadParameter, so
                // callers do not go ahead when the routine's state is unknown.
                rValue = ErrorCodes.FailedToReadParameter;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = "ErrorCodes", Value = rValue }));
            return rValue;
        }

        #region Read ids [No Cach-read]
        /// <summary>
        /// Performs a read operation on a collection of parameter DIDs. The newly
        /// read values will be cached for future examination. Read-blocked parameters
        /// are returned with a rejected read status.
        /// </summary>
        /// <param name="ids">Collection of parameter DIDs to read.</param>
        /// <param name="flags">Flags to control flags of the read operation.</param>
        /// <param name="updateCache">Determine if cache should be updated. Default = <b>True</b></param>
        /// <param name="cancellationToken">Used for cancelling the read operation.</param>
        /// <returns>Collection of parameters that were read</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IParameterGroup Read(List<string> ids, ReadWriteFlags flags, bool updateCache = true, CancellationToken cancellationToken = new CancellationToken())
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var logArgs = new List<Argument>
                {
                    new Argument {Name="ids", Value=ids, Type="List<String>"},
                    new Argument {Name="flags", Value=flags, Type=Constants.READWRITEFLAGS },
                    new Argument {Name="cancellationToken", Value=cancellationToken, Type=Constants.CANCELLATIONTOKEN },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName, logArgs));
            }
            IParameterGroup result = new ParameterGroup();
            try
            {
                var nonStandardStartWith0x = new List<string>();
                // The ids handed back here are the ones still to be read. Ids that start with 0x
                // and are blocked are added to nonStandardStartWith0x through the ref argument,
                // and are reported at the end with a rejected status instead of being read.
                var readBlockedParameters = FilterReadBlockedParameters(ids, ref nonStandardStartWith0x, flags, cancellationToken);
                // Splitting on NonStdPrefix sends standard ids to the base batch read in one
                // request. Non-standard ids go one at a time through NonStdParameterHelper. The
                // result lists the standard parameters first, then the non-standard ones, then the
                // rejected ones.
                var nonStdIds = readBlockedParameters.FindAll(id => id.StartsWith(Constants.NonStdPrefix)).ToList();
                var stdIds = readBlockedParameters.Where(id => !id.StartsWith(Constants.NonStdPrefix)).ToList();
                foreach (var standardParameter in base.Read(stdIds, flags, updateCache))
                {
                    result.Add(standardParameter);
                    // Cancellation is only checked between parameters. The batch read started by
                    // base.Read runs to the end before the token is looked at, and anything
                    // already in result is lost when the exception is thrown.
                    if (cancellationToken.IsCancellationRequested) cancellationToken.ThrowIfCancellationRequested();
                }
                foreach (var id in nonStdIds)
                {
                    var nonStdParameter = ReadNonStandardParameter(id, flags);
                    // A non-standard read that returns null is left out of the result, so callers
                    // may get fewer parameters back than ids they asked for.
                    if (nonStdParameter != null) result.Add(nonStdParameter);
                    if (cancellationToken.IsCancellationRequested) cancellationToken.ThrowIfCancellationRequested();
                }
                foreach (var id in nonStandardStartWith0x)
                {
                    // The rejected entry is built with a null value and ServiceRejected status.
                    // The final argument true makes BuildAndUpdateCachedParameter update the
                    // cache, so the next cached read sees the rejection too. GetProperties(id) is
                    // used as it is, with no null check.
                    result.Add(BuildAndUpdateCachedParameter(GetProperties(id), null, new ReadWriteStatus { Status = Status.ServiceRejected }, true));
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, Constants.ExceptionThrownWithMsg, ClassName, sourceMethodName, null, null, e));
                // The exception is logged and then rethrown with its original stack trace. The
                // caller never gets a partial result.
                throw;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = "BaseServices.Models.IParameterGroup", Value = result }));
            return result;
        }
        /// <summary>
        /// Read data from unit for a specified DID. This overload will always perform
        /// a read operation every time it is called.
        /// </summary>
        /// <param name="id">DID to request from diagnostic unit.</param>
        /// <param name="flags">Used to control the read operation.</param>
        /// <param name="updateCache">Determines if the updated value should be saved in the cache.</param>
        /// <returns>An object of type BaseServices.Models.IParameter</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IParameter Read(string id, ReadWriteFlags flags, bool updateCache = true)
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var logArgs = new List<Argument>
                {
                    new Argument {Name="id", Value=id, Type=Constants.STRING_TYPE_NAME},
                    new Argument {Name="flags", Value=flags, Type=Constants.READWRITEFLAGS }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName, logArgs));
            }
            // Non-standard ids skip base.Read and the read-rule filter used by the list overload.
            // Here updateCache is not passed on to them.
            if (id.StartsWith(Constants.NonStdPrefix))
            {
                var result = ReadNonStandardParameter(id, flags);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = Constants.PARAMETER_TYPE_NAME, Value = result }));
                return result;
            }
            var paramGroup = base.Read(new List<string> { id }, flags, updateCache);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = Constants.PARAMETER_TYPE_NAME, Value = paramGroup[id] }));
            // The group returned by base.Read is indexed by id. This assumes base.Read always
            // returns an entry for the requested id.
            return paramGroup[id];
        }
        #endregion

        #region Write values
        /// <summary>
        /// Perform a write for the provided dictionary of parameter DID and value.
        /// The property used for this value will be retrieved from the attached service 
        /// metadata file. If the attached file does not contain the parameter property
        /// no write will occur and the results will be missing the failed parameter.
        /// </summary>
        /// <param name="values">Dictionary of parameters DIDs and values.</param>
        /// <param name="flags">Used to control the write operation.</param>
        /// <returns>A list of strings containing the parameter DIDs that failed to write.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            var sourceMethodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var logArgs = new List<Argument>
                {
                    new Argument {Name="values", Value=values, Type="Dictionary<String,Object>"},
                    new Argument {Name="flags", Value=flags, Type=Constants.READWRITEFLAGS }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.EnteringMethod, ClassName, sourceMethodName, logArgs));
            }
            var rList = new List<string>();
            // Each key is written one by one through the single-value overload. A non-blank
            // result (the key, or the standard id a non-standard write went to) marks the key as
            // failed, as in WriteNonStdParameters; rList holds the failed keys, as the base's does.
            foreach (var key in values.Keys)
            {
                var id = Write(key, values[key], flags);
                if (!string.IsNullOrWhiteSpace(id)) rList.Add(key);
            }

            // SaveChange is called only when at least one write succeeded. With
            // an empty dictionary both counts are 0, and it is not called.
            if (rList.Count < values.Count)
            {
                SaveChange(1000);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Constants.ExitingMethod, ClassName, sourceMethodName, null, new ReturnValue { Type = "List<String>", Value = rList }));
            return rList;
        }
        #endregion
        #endregion
    }
}
