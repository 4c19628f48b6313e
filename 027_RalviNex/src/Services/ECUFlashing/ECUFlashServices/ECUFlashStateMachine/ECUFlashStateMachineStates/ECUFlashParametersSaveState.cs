using Applications.Core;
using Common;
using Common.Models;
using RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using EltaNia;
using EltaNia.Models.Metadata;
using EltaNia.Models;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Metadata;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    /// <summary>
    /// State that handles saving parameter data before flashing.
    /// </summary>

    public class ECUFlashParametersSaveState : ECUFlashBaseState
    {
        /// <summary>
        /// To log the version of the file returned by GIT and visible in the logging.
        /// </summary>
        private readonly string _version = "$Id: 63ca87a81f96fc34236ced60ebfca8fafc88fb62 $";

        /// <summary>
        /// The _meta data service
        /// </summary>
        private readonly IMetadataService _metadataService;
        /// <summary>
        /// The _saved mandatory Saved and Restore parameters
        /// </summary>
        private IParameterGroup _savedMandatorySnRParameters;
        /// <summary>
        /// The saved optional sn r parameters
        /// </summary>
        private IParameterGroup _savedOptionalSnRParameters;
        /// <summary>
        /// The failed optional Saved and Restore parameter ids
        /// </summary>
        private readonly Dictionary<string, object> _failedOptionalSnRParametersIDs;
        /// <summary>
        /// The failed mandatory sn r parameters ids
        /// </summary>
        private readonly Dictionary<string, object> _failedMandatorySnRParametersIDs;
        /// <summary>
        /// The should save optional parameters
        /// </summary>
        private readonly bool _shouldSaveOptionalParameters;
        /// <summary>
        /// The fn p metadata
        /// </summary>
        private FnPMetadata _fnPMetadata;
        /// <summary>
        /// The did mapping
        /// </summary>
        private IReadOnlyDictionary<string, string> _didMapping = null;
        /// <summary>
        /// Initializes a new instance of the <see cref="ECUFlashParametersSaveState"/> class.
        /// </summary>
        /// <param name="dataService">Data service implementation.</param>
        /// <param name="metadataService">Metadata service implementation.</param>
        /// <param name="saveOptionalParameters">Whether the optional parameters are saved too.</param>
        /// <param name="progressType">Optional progress type.</param>
        /// <param name="description">Optional state description.</param>
        /// <param name="possibleNextStates">Optional possible next states.</param>
        public ECUFlashParametersSaveState(IDataService dataService, IMetadataService metadataService, bool saveOptionalParameters,
            ProgressType progressType, string description = "",
            List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            // Empty groups and dictionaries mean the public getters never return null, even before
            // the action has run.
            _savedMandatorySnRParameters = new ParameterGroup();
            _savedOptionalSnRParameters = new ParameterGroup();
            _failedOptionalSnRParametersIDs = new Dictionary<string, object>();
            _failedMandatorySnRParametersIDs = new Dictionary<string, object>();
            _metadataService = metadataService;
            _shouldSaveOptionalParameters = saveOptionalParameters;
        }

        /// <summary>
        /// Gets the saved mandatory sn r parameters.
        /// </summary>
        /// <value>The saved mandatory sn r parameters.</value>
        public IParameterGroup SavedMandatorySnRParameters
        {
            get { return _savedMandatorySnRParameters; }
        }

        /// <summary>
        /// Gets the saved optional sn r parameters.
        /// </summary>
        /// <value>The saved optional sn r parameters.</value>
        public IParameterGroup SavedOptionalSnRParameters
        {
            get { return _savedOptionalSnRParameters; }
        }

        /// <summary>
        /// Gets the failed mandatory sn r parameters ids.
        /// </summary>
        /// <value>The failed mandatory sn r parameters ids.</value>
        public Dictionary<string, object> FailedMandatorySnRParameterIDs
        {
            get { return _failedMandatorySnRParametersIDs; }
        }

        /// <summary>
        /// Gets the failed optional sn r parameters ids.
        /// </summary>
        /// <value>The failed optional sn r parameters ids.</value>
        public Dictionary<string, object> FailedOptionalSnRParametersIDs
        {
            get { return _failedOptionalSnRParametersIDs; }
        }

        /// <summary>
        /// Executes the action data of the current state.
        /// </summary>
        /// <param name="inputActionData">Optional IActionData object that provides state with necessary data.
        /// This parameter is optional as during some states we might not have the need for any external data.</param>
        /// <returns>
        /// IActionData with transition state (and it's IStateData).
        /// </returns>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string MethodName = "ExecuteAction";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = "inputActionData",
                        Value = inputActionData,
                        Type = "IActionData",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, ConstantFlashing.VERBOSE,
                    _version, MethodName, args), LogLevel.FINE);
            }
            // Update flashing progress.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0.0, 100));

            // The base action runs on a worker thread and blocks on its Result there, so the
            // state's base handling finishes before any parameter is read.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // Read the save and restore parameters before flashing.
            try
            {
                List<string> mandatorySnRIDs = new List<string>();
                List<string> allMandatoryIds = _metadataService.SystemMetadata.GetAllMandatorySnRParameters();
                // The saved groups are replaced on each run. The optional group is replaced only
                // when optional saving is enabled.
                _savedMandatorySnRParameters = new ParameterGroup();
                if (_shouldSaveOptionalParameters)
                {
                    mandatorySnRIDs = _metadataService.SystemMetadata.GetAllOptionalSnRParameters();
                    _savedOptionalSnRParameters = new ParameterGroup();
                }                
                
                // This splits the IDs into batches of fifty by index / 50. For example, 120 IDs
                // give batches of 50, 50 and 20, and an empty list gives no batches.
                IEnumerable<IEnumerable<string>> groupMandatoryParams = allMandatoryIds.Select((e, o) => ValueTuple.Create(e, o)).GroupBy(x => x.Item2 / 50).Select(e => e.Select(x => x.Item1));
                // Despite its name, mandatorySnRIDs holds the optional IDs. It stays empty unless
                // optional saving is enabled, so no optional batches are read in that case.
                IEnumerable<IEnumerable<string>> groupOptionalParams = mandatorySnRIDs.Select((e, o) => ValueTuple.Create(e, o)).GroupBy(x => x.Item2 / 50).Select(e => e.Select(x => x.Item1));

                // With no batches, the loops are skipped and the result is reported as success
                // with nothing saved. This check also keeps the step size below from dividing by
                // zero.
                if (groupMandatoryParams.Count() + groupOptionalParams.Count() > 0)
                {

                    // Fetch current values of the mandatory parameters from the state data and store it into a list for future reset.
                    float eachStep = 100f / ( groupMandatoryParams.Count() + groupOptionalParams.Count() );
                    // Each batch reports its share before it advances. For example, with 4 batches
                    // the step is 25, and the reports are 25, 50, 75 and 100.
                    float progressPercentage = eachStep;                                      
                               

                    foreach (IEnumerable<string> paramGroup in groupMandatoryParams)                        
                    {
                        List<string> failedParameterIds = new List<string>();
                        // Mandatory batches are read with status checks, unlike the optional
                        // batches. The failed IDs that come back are added to the mandatory
                        // failure dictionary.
                        IParameterGroup savedMandatorySnRParameters = _dataService.Read( paramGroup.ToList(), ref failedParameterIds, ReadWriteFlags.None, true, default(CancellationToken));
                        _savedMandatorySnRParameters.AddRange(savedMandatorySnRParameters);
                        foreach (string failedParameterId in failedParameterIds)
                        {
                            if (!_failedMandatorySnRParametersIDs.ContainsKey(failedParameterId))
                            {
                                _failedMandatorySnRParametersIDs.Add(failedParameterId, string.Empty);
                            }
                        }

                        // Update flashing progress.
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, progressPercentage, 100));
                        progressPercentage += eachStep;
                    }

                    foreach (IEnumerable<string> paramGroup in groupOptionalParams)
                    {
                        // Optional batches skip the status check, so each parameter's own
                        // ReadStatus is inspected below instead.
                        IParameterGroup savedOptionalSnRParameters = _dataService.Read(paramGroup.ToList(), ReadWriteFlags.SkipStatusCheck, true, CancellationToken.None);

                        if ( savedOptionalSnRParameters !=null && savedOptionalSnRParameters.Count > 0 )
                        {
                            // This is fetched again for every non-empty optional batch. The
                            // display-name lookup depends on it being set before it runs.
                            _fnPMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<FnPMetadata>("FUNCTION4");
                            // This map is rebuilt for each batch and is used by the menu-path
                            // lookup. ToDictionary throws on a duplicate ID, and that exception is
                            // caught below and reported as a bundle read failure.
                            _didMapping = savedOptionalSnRParameters.ToDictionary(p => p.ID, p => p.DisplayName);
                            foreach (var savedOptionalSnRParameter in savedOptionalSnRParameters)
                            {
                                if (savedOptionalSnRParameter.ReadStatus.Status == Status.Failed)
                                {
                                    // save the failed DID so that the user can be alerted about this.
                                    (savedOptionalSnRParameter as Parameter).DisplayName = GetParamDisplayNameFromMetadata(savedOptionalSnRParameter)
                                        ?? savedOptionalSnRParameter.DisplayName;
                                    if (!_failedOptionalSnRParametersIDs.ContainsKey(savedOptionalSnRParameter.DisplayName))
                                    {
                                        _failedOptionalSnRParametersIDs.Add(savedOptionalSnRParameter.DisplayName, string.Empty);
                                    }
                                }
                                else if (savedOptionalSnRParameter.ReadStatus.Status == Status.Success)
                                {
                                    // Only reads with Success status are kept. Reads in any status
                                    // other than Failed or Success are logged and nothing else.
                                    _savedOptionalSnRParameters.Add(savedOptionalSnRParameter);
                                }
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Read DID:" + savedOptionalSnRParameter.ID + "Status:" + savedOptionalSnRParameter.ReadStatus.Status.ToString(),
                                            _version, MethodName), LogLevel.FINE);
                            }
                        }

                        // Update flashing progress.
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.InProgress, progressPercentage, 100));
                        progressPercentage += eachStep;
                    }
                }

                // The success result carries both failure dictionaries, so optional read failures
                // are reported without failing the step.
                SavingParametersResultData resultData = new SavingParametersResultData(FlashServiceErrorCodes.None);

                resultData.FailedMandatorySnRParameters = _failedMandatorySnRParametersIDs;
                resultData.FailedOptionalSnRParameters = _failedOptionalSnRParametersIDs;

                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Succeed, 100, 
                    100, resultData));
            }
            catch
            {
                // Any exception in the read sequence ends the step with GetParameterBundleFailed,
                // and no success result is sent.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, ConstantFlashing.PARAMETER_BUNDLE_READING_FAILED, 
                        _version, MethodName),LogLevel.ERROR);
                OnErrorTransitToCompleteState(FlashServiceErrorCodes.GetParameterBundleFailed);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, ConstantFlashing.ECU_FLASH_PARAMETERS_SAVE_STATE_COMPLETED,
                _version, MethodName, null, new ReturnValue()
                {
                    Type = "IActionData",
                    Value = _outputActionData,
                }
                ), LogLevel.FINE);

            // _outputActionData is set by the base state or by the error transition, not by this
            // method.
            return _outputActionData;
        }
        private string GetParamDisplayNameFromMetadata(IParameter parameter)
        {
            // With no menu elements, or no parameter, this falls back to the parameter's own
            // display name, or to an empty string when the parameter is null.
            if (parameter == null || _fnPMetadata.Elements == null)
                return parameter?.DisplayName ?? string.Empty;
            // Top-level elements are searched in order, and the first non-blank path wins, so a
            // DID that appears twice is named by its first occurrence.
            foreach (var element in _fnPMetadata.Elements)
            {
                string displayName = GetParamDisplayNameInSubMenu(element, parameter.ID, string.Empty);
                if (!string.IsNullOrWhiteSpace(displayName))
                    return displayName;

            }
            return parameter?.DisplayName ?? string.Empty;
        }
        private string GetParamDisplayNameInSubMenu(FnPElementMetadata elementMetadata, string parameterID, string displayName,
                IReadOnlyDictionary<string, string> previousListOfParams = null)
        {

            string currentDisplayName;
            // Only display names from the current optional batch are in _didMapping, so a DID
            // outside that batch gives a null segment. With a prefix such as "A", that step
            // becomes "A >> ".
            _didMapping.TryGetValue(elementMetadata.DID, out currentDisplayName);
            string newDisplayName = string.IsNullOrWhiteSpace(displayName)
            ? currentDisplayName : displayName + @" >> " + currentDisplayName;

            // Returns the path of display names from the top-level element down to the match,
            // joined with " >> ", for example "Engine >> Idle >> Speed". When the matched element
            // is top-level, only its own name is returned.
            if (elementMetadata.DID == parameterID) // we found our element
                return newDisplayName;             
            if (elementMetadata.ChildElements != null)
            {
                foreach (var childElement in elementMetadata.ChildElements)
                {
                    var childDisplayName = GetParamDisplayNameInSubMenu(childElement, parameterID, newDisplayName, _didMapping);
                    if (!string.IsNullOrWhiteSpace(childDisplayName)) // if child found , send it up the chain
                        return childDisplayName;
                }
            }
            // Null means the ID is not in this subtree. The caller then tries the next sibling,
            // and empty or whitespace results are treated the same way.
            return null;
        }
    }
}
