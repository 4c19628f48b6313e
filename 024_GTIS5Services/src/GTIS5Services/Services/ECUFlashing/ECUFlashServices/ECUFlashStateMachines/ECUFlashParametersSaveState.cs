/*
 * Reads from the ECU the mandatory SnR parameter IDs listed by the metadata service, and the
 * optional ones as well when the state is built with saveOptionalParameters set. The reads go
 * through the data service in batches of 50 IDs. The values read and the IDs that failed are kept
 * in fields, which later flashing states can get through the public properties. Each batch raises
 * a progress event, and a final success event carries a result listing the failed IDs. Any
 * exception during the reads is logged as a warning and moves the flow to the complete state with
 * an error code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    public class ECUFlashParametersSaveState : ECUFlashBaseState
    {
        /// <summary>
        /// Set once from reflection to the declaring type's name and passed to every log message
        /// built in this class.
        /// </summary>
        private readonly string CLASS_NAME;

        private readonly IMetadataService _metadataService;
        /// <summary>
        /// Replaced with a new group at the start of each ExecuteAction, so a reference taken
        /// before a run keeps the earlier values.
        /// </summary>
        private IParameterGroup _savedMandatorySnRParameters;
        /// <summary>
        /// Replaced only when optional saving is enabled; otherwise it stays the empty group
        /// created in the constructor.
        /// </summary>
        private IParameterGroup _savedOptionalSnRParameters;
        private readonly List<string> _failedOptionalSnRParams;
        private readonly List<string> _failedMandatorySnRParams;
        /// <summary>
        /// Fixed at construction. When false, the optional ID list stays empty, so no optional
        /// batches are read.
        /// </summary>
        private readonly bool _saveOptionalParameters;

        /// <summary>
        /// <see cref="ECUFlashParametersSaveState"/> constructor
        /// </summary>
        /// <param name="dataService"></param>
        /// <param name="metadataService"></param>
        /// <param name="saveOptionalParameters">
        ///     Parameter specifying whether Optional Parameters are supported,
        /// indicating whether to save or not
        /// </param>
        /// <param name="progressType"> Current Progress Type </param>
        /// <param name="description"> Current State Description </param>
        /// <param name="possibleNextStates"> Target States for Current </param>
        public ECUFlashParametersSaveState(IDataService dataService, IMetadataService metadataService,
            bool saveOptionalParameters, ProgressType progressType, string description = "", 
            List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _savedMandatorySnRParameters        = new ParameterGroup();
            _savedOptionalSnRParameters         = new ParameterGroup();
            _failedOptionalSnRParams            = new List<string>();
            _failedMandatorySnRParams           = new List<string>();
            
            CLASS_NAME = MethodBase.GetCurrentMethod().DeclaringType?.Name;
            _metadataService                    = metadataService;
            _saveOptionalParameters             = saveOptionalParameters;
        }

        /// <summary>
        /// Saved Mandatory SnR Params
        /// </summary>
        public IParameterGroup SavedMandatorySnRParameters
        {
            get { return _savedMandatorySnRParameters; }
        }

        /// <summary>
        /// Saved Optional SnR Params
        /// </summary>
        public IParameterGroup SavedOptionalSnRParameters
        {
            get { return _savedOptionalSnRParameters; }
        }

        /// <summary>
        /// Categorized Failed Mandatory SnR Param IDs
        /// </summary>
        public List<string> FailedMandatorySnRParameterIDs
        {
            get { return _failedMandatorySnRParams; }
        }

        /// <summary>
        /// Categorized Failed Optional SnR Param IDs
        /// </summary>
        public List<string> FailedOptionalSnRParametersIDs
        {
            get { return _failedOptionalSnRParams; }
        }

        /// <summary>
        /// Actions to be performed in the Parameters Save State
        /// </summary>
        /// <param name="inputActionData"> <see cref="IActionData"/> </param>
        /// <returns> <see cref="Task"/> of <see cref="IActionData"/> </returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = $"{nameof(ECUFlashParametersSaveState)}.{nameof(ExecuteAction)}";
            // The argument list is built only when DEBUG logging is enabled, which avoids the
            // allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument()
                    {
                        Name = nameof(inputActionData),
                        Value = inputActionData, Type = nameof(IActionData)
                    }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.DEBUG, null, CLASS_NAME, methodName, args),
                    LogLevel.DEBUG);
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                FlashingStateStatus.InProgress, 0, 100));

            // The base action runs on a separate task and its result is awaited before any reads;
            // its return value is discarded. This call sits outside the try, so an exception
            // thrown here is not handled by the catch below.
            await Task<IActionData>.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            try
            {
                List<string> optionalParamIDs          = new List<string>();
                // The mandatory IDs are fetched on every run, so metadata changes between runs are
                // picked up.
                List<string> mandatoryParamIDs         = _metadataService.SystemMetadata.GetAllMandatorySnRParameters();
                _savedMandatorySnRParameters    = new ParameterGroup();
                
                if (_saveOptionalParameters)
                {
                    optionalParamIDs                = _metadataService.SystemMetadata.GetAllOptionalSnRParameters();
                    _savedOptionalSnRParameters     = new ParameterGroup();
                }

                // Group the Mandatory SnR Params in units of 50 parameters each
                var groupedMandatoryParams = mandatoryParamIDs.
                    Select((o, s)=> new { Index = s, Value = o }).
                    GroupBy(s => s.Index / 50).
                    Select(o => o.Select(s => s.Value));
                
                // Same batching as the mandatory list; an empty list produces no groups. For
                // example, 120 IDs have indices 0–49 in group 0, 50–99 in group 1 and 100–119 in
                // group 2, giving three batches.
                var groupedOptionalParams  = optionalParamIDs.
                    Select((o, s) => new {Index = s, Value = o}).
                    GroupBy(s => s.Index / 50).
                    Select(o => o.Select(s => s.Value));

                SavingParametersResultData resultData;
                // This guard prevents a division by zero when both lists are empty; in that case
                // no reads happen and a NoError result with empty failure lists is still reported.
                if (groupedMandatoryParams.Count() + groupedOptionalParams.Count() > 0)
                {
                    // Each batch gets an equal share of 100. With 3 mandatory and 2 optional
                    // batches, each share is 20, and the events report 20, 40, 60, 80 and 100.
                    float progressValue = 100f / (groupedMandatoryParams.Count() + groupedOptionalParams.Count());
                    var progress = progressValue;
                    foreach (var paramGroup in groupedMandatoryParams)
                    {
                        List<string> failedParams = new List<string>();
                        // Reads one batch directly from the ECU. IDs that fail are returned
                        // through the ref list rather than thrown, and the default token means the
                        // read cannot be cancelled.
                        var savedParams = _dataService.Read(paramGroup.ToList(), ref failedParams,
                            ReadWriteFlags.ReadFromECU, true, default(CancellationToken));
                        _savedMandatorySnRParameters.AddRange(savedParams);
                        _failedMandatorySnRParams.AddRange(failedParams);
                        // Batch progress uses MayHaveWarning because some IDs in the batch may
                        // already have failed.
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                            FlashingStateStatus.MayHaveWarning, progress, 100));
                        progress += progressValue;
                    }

                    foreach (var paramGroup in groupedOptionalParams)
                    {
                        List<string> failedParams = new List<string>();
                        var savedParams = _dataService.Read(paramGroup.ToList(), ref failedParams,
                            ReadWriteFlags.ReadFromECU, true, default(CancellationToken));
                        _savedOptionalSnRParameters.AddRange(savedParams);
                        _failedOptionalSnRParams.AddRange(failedParams);
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                            FlashingStateStatus.MayHaveWarning, progress, 100));
                        progress += progressValue;
                    }
                }

                // The error code is always NoError here, even if IDs failed. Callers must inspect
                // the failed ID lists, which are the same list instances exposed by the
                // properties.
                resultData = new SavingParametersResultData(FlashServiceErrorCodes.NoError)
                {
                    FailedMandatorySnRParameterIDs = _failedMandatorySnRParams,
                    FailedOptionalSnRParametersIDs = _failedOptionalSnRParams
                };

                // This success event is the only place the result data is delivered; it is not
                // written to _outputActionData in this method.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description,
                    FlashingStateStatus.Success, 100, 100, resultData));
            }
            catch
            {
                // The bare catch discards the exception itself, so the warning carries only the
                // class and method names.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.WARN, null, CLASS_NAME, methodName),
                    LogLevel.WARN);
                        
                // Any failure inside the try, including a failed metadata lookup, maps to
                // SavingParametersFailure.
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.SavingParametersFailure);
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.DEBUG, null, CLASS_NAME, methodName, null,
                    new ReturnValue() {Type = nameof(IActionData), Value = this._outputActionData }),
                LogLevel.DEBUG);

            // Returns the base state's output data, which this method does not change.
            return this._outputActionData;
        }
    }
}
