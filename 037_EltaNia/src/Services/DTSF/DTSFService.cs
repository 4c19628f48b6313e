/*
 * Builds and drives a diagnostic test screen from feature metadata. ReadInitialState looks up the
 * metadata for the feature id, turns each metadata section into a UI section (title, instruction,
 * inputs, monitors, logs, status, footer) and wires the footer start/stop button to
 * StartStopCommand. Starting or stopping runs the metadata's operation through the data service,
 * sending arguments taken from the registered inputs, then starts or stops a monitor service that
 * polls the status and monitor parameters with an interval of 1000. Each poll passes the status
 * parameter to OnTestStatusParameterChanged, which updates IsTestRunning, the button text and the
 * timestamped status log that UpdateTestStatus appends to. ReadInitialState must run before the
 * command, monitoring and status paths, because they dereference the _feature and _metadata it
 * sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Applications.Core;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;

namespace EltaNia.Services.DTSF
{
    /// <summary>
    /// Virtual members (preconditions, input preparation, section builders, failure handling, the
    /// running-state hook) let derived features change single steps while the start/stop and
    /// polling flow stays in this class.
    /// </summary>
    public class DTSFService : FeatureService, IDTSFService, IFeatureService, INotifyPropertyChanged
    {
        #region "Private Members"

        private readonly string TAG = "DTSFService";

        /// <summary>
        /// Every input with a non-empty Id built for the Inputs section or inside an array input,
        /// keyed by Id. A second input with the same Id is not added, so the first one wins.
        /// </summary>
        private readonly Dictionary<string, DTSFInput> mRegisteredInputs = new Dictionary<string, DTSFInput>();
        /// <summary>
        /// The subset of mRegisteredInputs whose ArgumentName is non-empty. GetInputArguments turns
        /// these entries into the arguments sent when a test starts.
        /// </summary>
        private readonly Dictionary<string, DTSFInput> mInputArguments = new Dictionary<string, DTSFInput>();

        private bool _isTestRunning;

        /// <summary>
        /// Raw status value seen on the previous poll, so a status line is logged only on change.
        /// </summary>
        private int? _lastStatusValue;

        /// <summary>
        /// Footer item with Id DT_INPUT_BTNSTARTSTOP, found at the end of ReadInitialState. While
        /// it is null, CanStartStopCommand returns false and neither the IsTestRunning setter nor
        /// UpdateStartStopState relabels it.
        /// </summary>
        private DTSFInput _startStopInput;

        #endregion

        #region "Protected Members"

        /// <summary>
        /// Replaced by a new instance on every ReadInitialState call; the section lookups in
        /// UpdateTestStatus, EnableDisableInputs and BringStatusSectionIntoView read its Sections
        /// list.
        /// </summary>
        protected DTSFFeature _feature;

        /// <summary>
        /// Feature metadata fetched by feature id in ReadInitialState; stays null if the lookup
        /// finds nothing. Operation id, status parameter id and the section status maps all come
        /// from here.
        /// </summary>
        protected DTSFMetadata _metadata;
        /// <summary>
        /// Created in the constructor for this feature id. StartMonitoring gives it the parameters
        /// to poll and ReadMonitorParameterCallBack as its callback.
        /// </summary>
        protected readonly IMonitorService _monitorService;


        /// <summary>
        /// Mnemonic for a running test. It is the button label while running and the status line
        /// logged after a successful start, and PopulateStatusSection compares the startup status
        /// mapping against it to detect a test that is already running.
        /// </summary>
        protected const string OperationStatusMnemonic_Running = "DT_STATUS_ACTIVE";
        /// <summary>
        /// Mnemonic for a stopped test: the button label when not running and the status line
        /// logged after a successful stop.
        /// </summary>
        protected const string OperationStatusMnemonic_Stopped = "DT_STATUS_INACTIVE";
        protected const string ContractorOperationStatusMnemonic_Running = "DT_STATUS_CONTACTORON";
        protected const string ContractorOperationStatusMnemonic_Stopped = "DT_STATUS_CONTACTOROFF";

        #endregion

        public bool IsTestRunning
        {
            get => _isTestRunning;

            // OnTestRunningStateChanged and the relabelling run on every assignment, whatever
            // SetPropertyValue does with an unchanged value. In the constructor _startStopInput is
            // still null, so only the notification and the hook happen there.
            protected set
            {
                base.SetPropertyValue(ref _isTestRunning, value, true, nameof(IsTestRunning));

                // Raise other property changed events..
                OnTestRunningStateChanged(value);

                if (_startStopInput != null)
                {
                    // Translates the running or stopped mnemonic, so the button text reflects the
                    // current state rather than the action it performs.
                    _startStopInput.Text = _metadataService.TranslationMetadata.Get(value ?
                            OperationStatusMnemonic_Running : OperationStatusMnemonic_Stopped);
                }
            }
        }

        /// <summary>
        /// Empty hook called from the IsTestRunning setter with the new value; derived features
        /// override it to raise their own dependent notifications.
        /// </summary>
        protected virtual void OnTestRunningStateChanged(bool currentState) { }

        /// <summary>
        /// Fallback mnemonic logged when a return code has no entry in the operation section's
        /// status map, or when a start/stop attempt ends through neither branch of StartStopTest.
        /// </summary>
        protected virtual string OperatinStatusMnemonic_Unknown => "DT_STATUS_UNKNOWN";
        // Status mnemonics of the data a test writes back (BMS Histograms).
        public const string CANT_CREATE_OR_UPDATE_DATA = "DT_STATUS_CANT_CREATE_OR_UPDATE_DATA", USAGE_DATA_MUST_BE_READ_FIRST = "DT_STATUS_USAGE_DATA_MUST_BE_READ_FIRST";
        protected virtual string OperatinStatusMnemonic_UserAborted => "DT_STATUS_USER_ABORTED";
        protected virtual string OperatinStatusMnemonic_InProcess => "DT_STATUS_INPROGRESS";
        protected virtual string OperatinStatusMnemonic_LogicError => "DT_STATUS_LOGIC_ERROR";

        /// <summary>
        /// Read-only view wrapping mRegisteredInputs, so it reflects later additions and removals
        /// without being rebuilt.
        /// </summary>
        protected ReadOnlyDictionary<String, DTSFInput> RegisteredInputs { get; private set; }

        /// <summary>
        /// Read-only view wrapping mInputArguments; GetInputArguments iterates it to build the
        /// start arguments.
        /// </summary>
        protected ReadOnlyDictionary<String, DTSFInput> InputArguments { get; private set; }

        public IRelayCommand<object> StartStopCommand { get; private set; }

        /// <summary>
        /// featureId selects the feature metadata in ReadInitialState and also identifies the
        /// monitor service created here.
        /// </summary>
        public DTSFService(string featureId,
                          IDataService dataService,
                        IMetadataService metadataService) : base(dataService, metadataService)
        {
            _featureType = featureId;
            IsTestRunning = false;
            _monitorService = new MonitorService(featureId, dataService);
            RegisteredInputs = new ReadOnlyDictionary<String, DTSFInput>(mRegisteredInputs);
            InputArguments = new ReadOnlyDictionary<String, DTSFInput>(mInputArguments);
            // Both delegates route to private methods: CanStartStopCommand picks the precondition
            // for the current direction, and Execute_StartStopCommand performs the action.
            StartStopCommand = new RelayCommandBase<object>(e => Execute_StartStopCommand(e),
                e => CanStartStopCommand(e));
        }

        /// <summary>
        /// Chooses the precondition for what the button would do next. Example: IsTestRunning true
        /// leads to CheckStopPrecondition, false to CheckStartPrecondition; both return true in the
        /// base class. Without a start/stop button the command is never executable.
        /// </summary>
        private bool CanStartStopCommand(object e)
        {
            bool canExecute = false;
            if (_startStopInput != null)
            {
                if (IsTestRunning)
                {
                    canExecute = CheckStopPrecondition();
                }
                else
                {
                    canExecute = CheckStartPrecondition();
                }
            }

            return canExecute;
        }

        /// <summary>
        /// Two separate checks on the same parameter. Start and stop actions go through
        /// StartStopTest, AUTO_FLASH runs ResetCommand, and any other parameter only produces the
        /// trace lines. The status section is scrolled into view first, so the status line the
        /// action adds is visible.
        /// </summary>
        private async void Execute_StartStopCommand(object parameter)
        {
            const string METHOD = nameof(Execute_StartStopCommand);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD,
                    "Execute_StartStopCommand: Execute_StartStopCommand",
                new List<Argument> { new Argument { Name = "parameter", Type = "object", Value = parameter } });

            if (parameter is DTSFInput e)
            {
                if (e.Action == "DT_INPUT_BTNSTART" || e.Action == "DT_INPUT_BTNSTOP")
                {
                    BringStatusSectionIntoView();
                    // The DTSFResult is discarded here; the outcome shows only through the status
                    // log, IsTestRunning and the button label.
                    StartStopTest(e);
                }
            }
            
            if (parameter is DTSFInput input && input.Action == "AUTO_FLASH")
            {
                BringStatusSectionIntoView();
                ResetCommand(input);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End Execute_StartStopCommand");
        }

        /// <summary>
        /// Runs the feature operation once with no arguments and logs the mnemonic the operation
        /// section maps its return code to. IsTestRunning, monitoring and input enabling are left
        /// untouched.
        /// </summary>
        public void ResetCommand(DTSFInput dTSFInput)
        {
            const string METHOD = nameof(ResetCommand);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start ResetCommand", new List<Argument> { new Argument { Name = nameof(dTSFInput), Value = dTSFInput, Type = nameof(DTSFInput) } });

            try
            {
                RoutineResponse response = _dataService.Execute(DTSFServiceConstants.OperationPrefix + _metadata.OperationId);

                // A null response counts as return code 1. Example: Execute returns null, so
                // returnCode is 1 and the logged mnemonic is the map entry with Key 1 if there is
                // one, otherwise DT_STATUS_UNKNOWN.
                int returnCode = response?.ReturnCode ?? 1;

                var outputStatus = OperatinStatusMnemonic_Unknown;
                // Same lookup as HandleOperationFailure, except that code 0 is also mapped here,
                // so a successful run is logged with whatever mnemonic the map gives for 0.
                var outputSection = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.DTSFOperation);
                if (outputSection != null)
                {
                    var statusMapInfoItem = outputSection.StatusInfo.Find(e => e.Key == returnCode);
                    if (statusMapInfoItem != null)
                    {
                        outputStatus = statusMapInfoItem.Mnemonic;
                    }
                }
                UpdateTestStatus(outputStatus);
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, exp);
            }
        }

        /// <summary>
        /// Rebuilds the whole feature model on each call. Sections is assigned only when metadata
        /// and its SectionInfo exist. An exception is logged and the feature built so far is
        /// returned, so a failure in one section builder skips the remaining sections and the
        /// footer wiring.
        /// </summary>
        public virtual DTSFFeature ReadInitialState()
        {
            const string METHOD = "ReadInitialState";
            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start ReadInitialState");

            try
            {
                _feature = new DTSFFeature();
                _metadata = _metadataService.SystemMetadata.GetFeatureMetadata<DTSFMetadata>(_featureType);

                if (_metadata != null)
                {
                    _feature.Id = _metadata.Id;
                    _feature.Name = _metadataService.TranslationMetadata.Get(_metadata.Mnemonic);

                    if (_metadata.SectionInfo != null)
                    {
                        _feature.Sections = new List<DTSFFeatureSection>();

                        // Sections are built in SectionInfo order, and any status read or
                        // IsTestRunning change in the status builder happens during this loop; the
                        // DisplayOrder each builder assigns sets the layout order separately.
                        foreach (DTSFSectionMetadata sectionMetadata in _metadata.SectionInfo)
                        {
                            PopulateSection(sectionMetadata);
                        }

                        // Looked up only after every section exists, and only a DTSFFooterSection
                        // matches the Footer type here.
                        if (_feature.Sections.Find(e => e.Type == DTSFFeatureSectionType.Footer) is DTSFFooterSection footerSection)
                        {
                            _startStopInput = footerSection.Items.Find(e => e.Id == "DT_INPUT_BTNSTARTSTOP");
                            if (_startStopInput != null)
                            {
                                _startStopInput.IsDefault = true;
                                // Replaces the ParameterizedRelayCommand that PopulateInput
                                // attached, so this button goes through the start/stop path and
                                // its CanExecute rules instead of PerformAction.
                                _startStopInput.PerformActionCommand = StartStopCommand;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, exp);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End ReadInitialState",
                    new ReturnValue { Type = "DTSFFeature", Value = _feature });
            return _feature;
        }

        /// <summary>
        /// Only DT_INPUT_BTNSTART and DT_INPUT_BTNSTOP do any work; any other action returns the
        /// Success false result without an error. An exception, including one from a null input, is
        /// logged and also yields Success false.
        /// </summary>
        public virtual DTSFResult PerformAction(DTSFInput input)
        {
            const string METHOD = "PerformAction";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "input", Value = input, Type = "DTSFInput" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start PerformAction", args);
            }

            DTSFResult response = new DTSFResult()
            {
                Success = false
            };

            try
            {
                switch (input.Action)
                {
                    case "DT_INPUT_BTNSTART":
                    case "DT_INPUT_BTNSTOP":
                        response = StartStopTest(input);
                        break;
                }

                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End PerformAction", new ReturnValue { Type = "DTSFResult", Value = response });
                return response;

            }
            catch (Exception exp)
            {
                DTSFResult response1 = new DTSFResult
                {
                    Success = false
                };
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, "End PerformAction", new ReturnValue { Type = "DTSFResult", Value = response1 }, exp);
                return response1;
            }
        }

        /// <summary>
        /// Command target of every input built by the one-argument PopulateInput. A parameter that
        /// is not a DTSFInput is ignored, and the result of PerformAction is dropped.
        /// </summary>
        private void Execute_PerformAction(object input)
        {
            const string METHOD = "Execute_PerformAction";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "input", Value = input, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start Execute_PerformAction", args);
            }

            if (input is DTSFInput dtsfInput)
            {
                PerformAction(dtsfInput);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End Execute_PerformAction");
        }

        private bool Execute_CanPerformAction(object input)
        {
            return CanPerformAction(input);
        }

        /// <summary>
        /// The base allows every input action; derived features override this to gate individual
        /// inputs.
        /// </summary>
        public virtual bool CanPerformAction(object input)
        {
            return true;
        }

        /// <summary>
        /// Returns false and changes nothing when the id is already registered. An input with a
        /// non-empty ArgumentName is also added to the argument map under the same id, so the two
        /// maps share keys.
        /// </summary>
        protected virtual bool AddToRegisteredInputs(string id, DTSFInput input)
        {
            const string METHOD = "AddToRegisteredInputs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "id", Value = id, Type = "string" },
                    new Argument { Name = "input", Value = input, Type = "DTSFInput" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start AddToRegisteredInputs", args);
            }

            bool wasAdded = false;

            if (!mRegisteredInputs.ContainsKey(id))
            {
                mRegisteredInputs.Add(id, input);

                if (input != null && !string.IsNullOrEmpty(input.ArgumentName))
                {
                    mInputArguments.Add(id, input);
                }

                wasAdded = true;
            }
            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End AddToRegisteredInputs", new ReturnValue { Type = "bool", Value = wasAdded });
            return wasAdded;
        }

        /// <summary>
        /// Removes the id from both maps; Dictionary.Remove ignores ids that are not present.
        /// </summary>
        protected virtual void RemoveFromRegisteredInputs(string id)
        {
            const string METHOD = "RemoveFromRegisteredInputs";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "id", Value = id, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start RemoveFromRegisteredInputs", args);
            }

            mRegisteredInputs.Remove(id);
            mInputArguments.Remove(id);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End RemoveFromRegisteredInputs");
        }

        /// <summary>
        /// The input's own Action is not consulted: the direction comes from IsTestRunning, so a
        /// start button pressed while running performs a stop. If the precondition for the current
        /// direction fails, neither branch runs and control falls through to the unknown-status
        /// path.
        /// </summary>
        protected virtual DTSFResult StartStopTest(DTSFInput input)
        {
            const string METHOD = "StartStopTest";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "input", Value = input, Type = "DTSFInput" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start StartStopTest", args);
            }

            try
            {
                if (IsTestRunning && CheckStopPrecondition())
                {
                    // Stop sends the operation id with the prefix and the arguments from
                    // OnPrepareInputsForStop, which is an empty set in the base class.
                    var response = StartStopTest(DTSFServiceConstants.OperationPrefix + _metadata.OperationId, OnPrepareInputsForStop());

                    if (response.Success)
                    {
                        // On success, monitoring stops before the stopped line is logged and the
                        // inputs are unlocked.
                        StopMonitoring();

                        UpdateTestStatus(OperationStatusMnemonic_Stopped);

                        EnableDisableInputs(true);
                    }

                    // A failed stop leaves IsTestRunning true; HandleOperationFailure has already
                    // logged the mapped failure status in that case.
                    IsTestRunning = !response.Success;
                    MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End StartStopTest",
                            new ReturnValue { Type = "DTSFResult", Value = response });
                    return response;
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    // Start sends the current values of the argument inputs through
                    // OnPrepareInputsForStart.
                    var response = StartStopTest(DTSFServiceConstants.OperationPrefix + _metadata.OperationId, OnPrepareInputsForStart());

                    if (response.Success)
                    {
                        // On success, polling begins, the running line is logged and the Inputs
                        // section is disabled until a stop, or until polling sees the routine has
                        // ended.
                        StartMonitoring();

                        UpdateTestStatus(OperationStatusMnemonic_Running);

                        EnableDisableInputs(false);
                    }
                    // IsTestRunning becomes true only when the start succeeded.
                    IsTestRunning = response.Success;
                    MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End StartStopTest",
                            new ReturnValue { Type = "DTSFResult", Value = response });
                    return response;
                }
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, exp);
            }

            // Reached after an exception or when the precondition for the current direction is
            // false: logs the unknown status and returns Success false.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);

            var response1 = new DTSFResult
            {
                Success = false
            };
            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End StartStopTest", new ReturnValue { Type = "DTSFResult", Value = response1 });
            return response1;
        }

        /// <summary>
        /// Sets Enabled on each input held directly in the first Inputs section, and only when that
        /// section is a DTSFInputSection; footer items are not touched.
        /// </summary>
        protected void EnableDisableInputs(bool inputSectionState)
        {
            const string METHOD = "EnableDisableInputs";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "inputSectionState", Value = inputSectionState, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start EnableDisableInputs", args);
            }

            var section = _feature.Sections.FirstOrDefault(e => e.Type == DTSFFeatureSectionType.Inputs);
            if (section != null)
            {
                if (section is DTSFInputSection inputSection)
                {
                    foreach (var input in inputSection.Inputs)
                    {
                        input.Enabled = inputSectionState;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End EnableDisableInputs");
        }

        /// <summary>
        /// Prepares the inputs for start ready for failure the test
        /// </summary>
        /// <returns>Collection of input arguments</returns>
        protected virtual Dictionary<string, object> OnPrepareInputsForStart()
        {
            const string METHOD = "OnPrepareInputsForStart";

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start OnPrepareInputsForStart");

            var inputArgs = GetInputArguments();

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End OnPrepareInputsForStart", new ReturnValue { Type = "Dictionary<string,object>", Value = inputArgs });
            return inputArgs;
        }

        /// <summary>
        /// Builds name-to-value pairs from InputArguments: a dropdown with a selection gives its
        /// option Index, a checkbox or toggle gives 1 or 0, and anything else gives its Text
        /// string. Example: a checked checkbox with ArgumentName Mode yields Mode = 1.
        /// </summary>
        private Dictionary<string, object> GetInputArguments()
        {
            const string METHOD = "GetInputArguments";

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start GetInputArguments");

            var operationInputArgs = new Dictionary<string, object>();

            if (0 < InputArguments.Count)
            {

                foreach (var input in InputArguments.Values)
                {
                    var ddi = input as DTSFDropdownInput;
                    // A dropdown with no SelectedOption skips this branch and falls through to the
                    // Text case, sending its translated label string.
                    if (ddi != null && ddi.SelectedOption != null)
                    {
                        operationInputArgs.Add(ddi.ArgumentName, ddi.SelectedOption.Index);
                    }
                    else
                    {
                        var checkBoxInput = input as DTSFCheckBoxInput;
                        if (checkBoxInput != null)
                        {
                            operationInputArgs.Add(checkBoxInput.ArgumentName, checkBoxInput.Checked ? 1 : 0);
                        }
                        else
                        {
                            // Two argument inputs that share an ArgumentName make Add throw; the
                            // calling StartStopTest catches the exception and logs the unknown
                            // status instead of starting.
                            operationInputArgs.Add(input.ArgumentName, input.Text);
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End GetInputArguments", new ReturnValue { Type = "Dictionary<string,object>", Value = operationInputArgs });
            return operationInputArgs;
        }

        /// <summary>
        /// Prepares the inputs for stopping
        /// </summary>
        /// <returns>Collection of input arguments</returns>
        protected virtual Dictionary<string, object> OnPrepareInputsForStop()
        {
            // The base stop sends an empty dictionary rather than null, so the operation receives
            // no arguments.
            return new Dictionary<string, object>();
        }

        /// <summary>
        /// Stops test monitoring
        /// </summary>
        protected virtual void StopMonitoring()
        {
            const string METHOD = "StopMonitoring";

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start StopMonitoring");

            // Stop and Clear run only while the monitor runs, so repeated calls or a call before
            // any start do nothing. The parameters are cleared along with the stop, and
            // StartMonitoring adds them all again on the next start.
            if (_monitorService.IsRunning)
            {
                _monitorService.Stop();
                _monitorService.Clear();
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End StopMonitoring");
        }

        /// <summary>
        /// Starts test monitoring
        /// </summary>
        protected virtual void StartMonitoring()
        {
            const string METHOD = "StartMonitoring";

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start StartMonitoring");

            // The status parameter is polled together with the ids of the Monitors section; among
            // the values read, the callback looks only at the status parameter.
            if (_metadata.StatusParameterId != null)
            {
                _monitorService.AddParameter(_metadata.StatusParameterId);
            }

            var monitorSection = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.Monitors);
            if (monitorSection != null && monitorSection.Monitors != null)
            {
                foreach (string key in monitorSection.Monitors)
                {
                    _monitorService.AddParameter(key);
                }
            }

            if (_monitorService != null)
            {
                _monitorService?.SetMonitorCallback(ReadMonitorParameterCallBack);
            }

            // _lastStatusValue is reset only when polling actually starts, so the first poll of a
            // new run logs its mapped status even if it matches the last value of the previous
            // run.
            if (!_monitorService.IsRunning)
            {
                _lastStatusValue = null;
                _monitorService.Start(1000);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End StartMonitoring");
        }

        /// <summary>
        /// Runs on each monitor tick. It reads all monitored ids in one call and passes only the
        /// status parameter on; an exception is logged and ends that tick.
        /// </summary>
        protected virtual void ReadMonitorParameterCallBack()
        {
            const string METHOD = "ReadMonitorParameterCallBack";

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start ReadMonitorParameterCallBack");

            try
            {
                if (_monitorService.Parameters != null)
                {
                    var errors = new List<string>();
                    var ids = _monitorService.Parameters.Select(e => e.ID).ToList();

                    var params1 = _dataService.Read(ids, out errors);

                    // Get status value from parameters
                    if (_metadata.StatusParameterId != null)
                    {
                        // If the status id is missing from the read result, this tick changes no
                        // state.
                        var statusParameter = params1.Find(_metadata.StatusParameterId);

                        if (statusParameter != null)
                        {
                            OnTestStatusParameterChanged(statusParameter);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, exp);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DEBUG, TAG, METHOD, "End ReadMonitorParameterCallBack");
        }

        /// <summary>
        /// Only raw value 1 counts as running. Any other value, for example 0 or 2, means stopped
        /// for both IsTestRunning and the button label, whatever the Status section maps it to.
        /// </summary>
        private void UpdateStartStopState(IParameter statusParameter)
        {
            const string METHOD = nameof(UpdateStartStopState);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(statusParameter), Value = statusParameter, Type = nameof(IParameter) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }
            
            string mnemonic = statusParameter.RawValueAs<int>() == 1 ?
                OperationStatusMnemonic_Running : OperationStatusMnemonic_Stopped;

            IsTestRunning = statusParameter.RawValueAs<int>() == 1;

            // Monitoring stops itself once the controller reports that the routine is no longer
            // running, for example when the routine ends on its own; the inputs are unlocked as
            // after a stop.
            if (!IsTestRunning && _monitorService.IsRunning)
            {
                StopMonitoring();
                EnableDisableInputs(true);
            }

            if (_startStopInput != null)
            {
                // Writes the same mnemonic pair that the IsTestRunning setter just applied.
                _startStopInput.Text = _metadataService.TranslationMetadata.Get(mnemonic);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// The base always allows a start. Overrides gate both the button's CanExecute and the
        /// start branch of StartStopTest.
        /// </summary>
        protected virtual bool CheckStartPrecondition()
        {
            return true;
        }
        /// <summary>
        /// The base always allows a stop. Overrides gate both the button's CanExecute and the stop
        /// branch of StartStopTest.
        /// </summary>
        protected virtual bool CheckStopPrecondition()
        {
            return true;
        }

        /// <summary>
        /// Any nonzero ReturnCode is a failure passed to HandleOperationFailure, and 0 is success.
        /// A null response from Execute throws here; the DTSFInput overload catches the exception
        /// and logs the unknown status.
        /// </summary>
        protected virtual DTSFResult StartStopTest(string serviceName, Dictionary<string, object> args = null)
        {
            const string METHOD = "StartStopTest";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var methodArgs = new List<Argument>
                {
                    new Argument { Name = nameof(serviceName), Value = serviceName, Type = "string" },
                    new Argument { Name = nameof(args), Value = args, Type = "Dictionary<string,object>" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start StartStopTest", methodArgs);
            }

            DTSFResult response = null;

            var operationCommandResponse = _dataService.Execute(serviceName, args);

            int statusCode = operationCommandResponse.ReturnCode;

            if (statusCode != 0)
            {
                response = HandleOperationFailure(statusCode);
            }
            else
            {
                response = new DTSFResult { Success = true };
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End StartStopTest", new ReturnValue { Type = "DTSFResult", Value = response });
            return response;
        }

        /// <summary>
        /// Logs the mnemonic mapped to the code and returns the code as text. Example: code 3 with
        /// a map entry whose Key is 3 logs that entry's mnemonic and returns ErrorDesc "3"; with no
        /// entry, DT_STATUS_UNKNOWN is logged.
        /// </summary>
        protected virtual DTSFResult HandleOperationFailure(int errorCode)
        {
            var outputStatus = OperatinStatusMnemonic_Unknown;
            var outputSection = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.DTSFOperation);
            if (outputSection != null)
            {
                var statusMapInfoItem = outputSection.StatusInfo.Find(e => e.Key == errorCode);
                if (statusMapInfoItem != null)
                {
                    outputStatus = statusMapInfoItem.Mnemonic;
                }
            }
            UpdateTestStatus(outputStatus);

            return new DTSFResult { Success = false, ErrorDesc = errorCode.ToString() };
        }

        /// <summary>
        /// Appends one translated line to the Status text and one row to StatusItems. The row is
        /// added through TryInvokeActiveDispatcher, so it reaches the UI thread even when called
        /// from a monitor tick. Without a Status section nothing happens.
        /// </summary>
        protected void UpdateTestStatus(string mnemonic)
        {
            const string METHOD = "UpdateTestStatus";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "mnemonic", Value = mnemonic, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start UpdateTestStatus", args);
            }

            try
            {

                if (_feature.Sections.Find(e => e.Type == DTSFFeatureSectionType.Status) is DTSFStatusSection statusSection)
                {
                    var status = _metadataService.TranslationMetadata.Get(mnemonic);
                    // Local time in a fixed yyyy/MM/dd HH:mm:ss pattern with the invariant
                    // culture, so the separators do not change with the user's locale.
                    var statusTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
                    statusSection.Status = statusSection.Status + _metadataService.TranslationMetadata.Get(mnemonic) + Environment.NewLine;
                    TryInvokeActiveDispatcher(() => statusSection.StatusItems.Add(new GridItem
                    {
                        Status = status,
                        Value = statusTime
                    })
                    );
                }
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, exp);
            }
            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End UpdateTestStatus");
        }

        /// <summary>
        /// Section types not listed here, such as Instruction and DTSFOperation, build no UI
        /// section. Instruction is added by the Title branch, and the DTSFOperation metadata is
        /// only used for return-code lookups.
        /// </summary>
        protected virtual void PopulateSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            switch (sectionMetadata.Type)
            {
                case DTSFFeatureSectionType.Title:
                    PopulateTitleSection(sectionMetadata);
                    break;
                case DTSFFeatureSectionType.Monitors:
                    PopulateMonitorSection(sectionMetadata);
                    break;
                case DTSFFeatureSectionType.Logs:
                    PopulateLogSection(sectionMetadata);
                    break;
                case DTSFFeatureSectionType.Inputs:
                    PopulateInputSection(sectionMetadata);
                    break;
                case DTSFFeatureSectionType.Status:
                    PopulateStatusSection(sectionMetadata);
                    break;
                case DTSFFeatureSectionType.Footer:
                    PopulateFooterSection(sectionMetadata);
                    break;
                case DTSFFeatureSectionType.Outputs:
                    PopulateOutputSection(sectionMetadata);
                    break;
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// The base adds no Outputs section; derived features override this to build one.
        /// </summary>
        protected virtual void PopulateOutputSection(DTSFSectionMetadata sectionMetadata)
        {
            
        }

        /// <summary>
        /// Builds the button row with DisplayOrder 6, the highest of the fixed orders 0 to 6 used
        /// by the section builders. Footer items are not registered, so they never contribute start
        /// arguments. A null result for an unlisted input type is still added to Items.
        /// </summary>
        private void PopulateFooterSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateFooterSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            var footerSectionFeature = new DTSFFooterSection
            {
                DisplayOrder = 6,
                Type = DTSFFeatureSectionType.Footer,
                Items = new List<DTSFInput>()
            };

            foreach (var obj in sectionMetadata.Items)
            {
                footerSectionFeature.Items.Add(PopulateInput(obj, sectionMetadata));
            }

            _feature.Sections.Add(footerSectionFeature);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Besides creating the status log section, this detects a test that was already running:
        /// it reads ParameterId, maps the raw value through this section's StatusInfo, and sets
        /// IsTestRunning only when the mapped mnemonic is DT_STATUS_ACTIVE. Monitoring is not
        /// started here; Startup resumes it when IsTestRunning is true.
        /// </summary>
        private void PopulateStatusSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateStatusSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            var section = new DTSFStatusSection()
            {
                Type = DTSFFeatureSectionType.Status,
                DisplayOrder = 4
            };

            try
            {
                AddColumnHeaderForStateSection(section);

                //Update the Start-Stop state by reading the current value at the startup
                if (sectionMetadata.ParameterId != null)
                {
                    var statusParamater = _dataService.Read(sectionMetadata.ParameterId);

                    if (statusParamater != null && statusParamater.ReadStatus.Status == Status.SUCCESS)
                    {
                        var statusMapItem = sectionMetadata.StatusInfo.Find(e => e.Key == statusParamater.RawValueAs<int>());
                        if (statusMapItem.Mnemonic == OperationStatusMnemonic_Running)
                        {
                            // On the first ReadInitialState call _startStopInput is still null
                            // here, so only the flag changes and the button label is not updated.
                            IsTestRunning = true;
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, exp);
            }

            // Added even when the status read fails or throws, so UpdateTestStatus always has
            // somewhere to write once this section is configured.
            _feature.Sections.Add(section);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Two label columns bound to GridItem.Status and GridItem.Value, the properties
        /// UpdateTestStatus fills with the translated status and the timestamp.
        /// </summary>
        private void AddColumnHeaderForStateSection(DTSFStatusSection statusSection)
        {
            List<DTSFGridColumnInfo> columns = new List<DTSFGridColumnInfo>();

            columns.Add(new DTSFGridColumnInfo()
            {
                Name = _metadataService.TranslationMetadata.Get("DT_STATE"),
                Type = DTSFInputType.LABEL,
                DisplayOrder = 1,
                BindingPropertyName = "Status"
            });

            columns.Add(new DTSFGridColumnInfo()
            {
                Name = _metadataService.TranslationMetadata.Get("DT_DATETIME"),
                Type = DTSFInputType.LABEL,
                DisplayOrder = 2,
                BindingPropertyName = "Value"
            });

            statusSection.UIContext = columns;
        }

        /// <summary>
        /// First updates the running state, then logs the mnemonic that the Status section maps to
        /// the raw value when it differs from the previous poll's. Unmapped values change the state
        /// but add no log line.
        /// </summary>
        protected void OnTestStatusParameterChanged(IParameter parameter)
        {
            const string METHOD = nameof(OnTestStatusParameterChanged);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(parameter), Value = parameter, Type = "IParameter" }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            // Runs before the mapping lookup, so the running state and button follow every poll,
            // whether or not the value is mapped.
            UpdateStartStopState(parameter);

            // Uses the Status section's map from metadata, the same map PopulateStatusSection uses
            // at startup. Without that section the state still updates, but nothing is logged and
            // _lastStatusValue is not updated.
            var section = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.Status);
            if (section == null)
            {
                return;
            }

            var item = section.StatusInfo.Find(e => e.Key == parameter.RawValueAs<int>());

            // Example: polls reading 1, 1, 2 log the mapped lines for 1 and then 2 only. An
            // unmapped value still updates _lastStatusValue, so the sequence 1, 5, 1 logs the line
            // for 1 twice.
            if (item != null && _lastStatusValue != parameter.RawValueAs<int>())
            {
                UpdateTestStatus(item.Mnemonic);
            }
            _lastStatusValue = parameter.RawValueAs<int>();

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// An empty Inputs list adds no section. Each input with an Id is registered, and those
        /// with an ArgumentName become start arguments; inputs without an Id, and null results, are
        /// still shown but never registered.
        /// </summary>
        protected void PopulateInputSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateInputSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            if (sectionMetadata.Inputs.Count > 0)
            {
                var inputSection = new DTSFInputSection
                {
                    Type = DTSFFeatureSectionType.Inputs,
                    DisplayOrder = 2,
                    Inputs = new List<DTSFInput>()
                };

                foreach (var obj in sectionMetadata.Inputs)
                {
                    var input = PopulateInput(obj, sectionMetadata);
                    if (input != null && !string.IsNullOrEmpty(input.Id))
                    {
                        AddToRegisteredInputs(input.Id, input);
                    }

                    inputSection.Inputs.Add(input);
                }

                _feature.Sections.Add(inputSection);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Dispatches by type: simple types go to the one-argument builder, GRID to
        /// PopulateGridInput and ARRAY to PopulateArrayInput, which recurses back here. Any other
        /// type gives null. BOSCHCCU returns directly without the end trace line.
        /// </summary>
        protected virtual DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, 
            DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateInput);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(inputMetadata), Value = inputMetadata, Type = nameof(DTSFInputMetadata) },
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) },
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            DTSFInput input = null;

            switch (inputMetadata.Type)
            {
                case DTSFInputType.LABEL:
                case DTSFInputType.CHECKBOX:
                case DTSFInputType.TOGGLEBUTTON:
                case DTSFInputType.BUTTON:
                case DTSFInputType.TEXTBOX:
                case DTSFInputType.DROPDOWN:
                case DTSFInputType.EVCCID:
                case DTSFInputType.SCMDATETIME:
                case DTSFInputType.BP97HISTOGRAM:
                case DTSFInputType.HYBRID:
                    input = PopulateInput(inputMetadata);
                    break;
                case DTSFInputType.BOSCHCCU:
                    return PopulateInput(inputMetadata);
                case DTSFInputType.GRID:
                    input = PopulateGridInput(inputMetadata);
                    break;
                case DTSFInputType.ARRAY:
                    input = PopulateArrayInput(inputMetadata, sectionMetadata);
                    break;
            }


            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}", new ReturnValue { Type = "DTSFInput", Value = input });
            return input;
        }

        /// <summary>
        /// Each child is built through this virtual dispatcher, so nested arrays recurse, and each
        /// child with an Id is registered like a top-level input. The array itself gets no Id and
        /// no command, so it is neither registered nor actionable.
        /// </summary>
        private DTSFInput PopulateArrayInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateArrayInput);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(inputMetadata), Value = inputMetadata, Type = nameof(DTSFInputMetadata) },
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) },
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            var input = new DTSFArrayInput()
            {
                Type = inputMetadata.Type,
                Action = inputMetadata.Action,
                Text = _metadataService.TranslationMetadata.Get(inputMetadata.TextMnemonic),
                DisplayOrder = inputMetadata.DisplayOrder,
                Elements = new List<DTSFInput>()
            };

            foreach (var childInputMetadata in inputMetadata.Inputs)
            {
                var element = PopulateInput(childInputMetadata, sectionMetadata);
                if (element != null && !string.IsNullOrEmpty(element.Id))
                {
                    AddToRegisteredInputs(element.Id, element);
                }

                input.Elements.Add(element);
            }

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}", new ReturnValue { Type = "DTSFInput", Value = input });
            return input;
        }

        /// <summary>
        /// Builds a grid with empty Items and translated column headers. CHECKBOX and TOGGLEBUTTON
        /// columns bind to Checked and all others to Text. Null metadata returns null, logged at
        /// ERROR level.
        /// </summary>
        protected virtual DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            const string METHOD = nameof(PopulateGridInput);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(inputMetadata), Value = inputMetadata, Type = nameof(DTSFInputMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            if (inputMetadata != null)
            {
                var dtsfInput = new DTSFGRidInput()
                {
                    Id = inputMetadata.Id,
                    Type = inputMetadata.Type,
                    Action = inputMetadata.Action,
                    Text = _metadataService.TranslationMetadata.Get(inputMetadata.TextMnemonic),
                    DisplayOrder = inputMetadata.DisplayOrder,
                    Columns = new List<DTSFGridColumnInfo>(),
                    Items = new List<GridItem>()
                };

                if (inputMetadata.Columns != null)
                {
                    foreach (var column in inputMetadata.Columns)
                    {
                        DTSFGridColumnInfo gridColumn = new DTSFGridColumnInfo()
                        {
                            Name = _metadataService.TranslationMetadata.Get(column.Mnemonic),
                            Type = column.Type,
                            DisplayOrder = column.DisplayOrder
                        };

                        switch (gridColumn.Type)
                        {
                            case DTSFInputType.CHECKBOX:
                            case DTSFInputType.TOGGLEBUTTON:
                                gridColumn.BindingPropertyName = "Checked";
                                break;

                            case DTSFInputType.DROPDOWN:
                                gridColumn.BindingPropertyName = "Text";
                                break;

                            default:
                                gridColumn.BindingPropertyName = "Text";
                                break;
                        }

                        dtsfInput.Columns.Add(gridColumn);
                    }
                }

                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}", new ReturnValue { Type = "DTSFInput", Value = dtsfInput });
                return dtsfInput;
            }

            MsgLogger.Instance.WriteLine(LogLevel.ERROR, TAG, METHOD, "End {0}");
            return null;
        }

        /// <summary>
        /// Creates the concrete input for the type, copies the common metadata onto it and attaches
        /// a command that calls Execute_PerformAction. Types not listed in the switch get a plain
        /// DTSFInput.
        /// </summary>
        protected DTSFInput PopulateInput(DTSFInputMetadata inputMetadata)
        {
            const string METHOD = nameof(PopulateInput);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(inputMetadata), Value = inputMetadata, Type = nameof(DTSFInputMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            DTSFInput input = null;

            switch (inputMetadata.Type)
            {
                case DTSFInputType.CHECKBOX:
                case DTSFInputType.TOGGLEBUTTON:
                    input = new DTSFCheckBoxInput();
                    break;
                case DTSFInputType.DROPDOWN:
                    DTSFDropdownInput dropdownInput = new DTSFDropdownInput();
                    if (inputMetadata.Options != null)
                    {
                        // The default option is found by parsing DefaultValue as an int and
                        // matching it against option Index. Example: DefaultValue "2" selects the
                        // option with Index 2. A non-numeric value or no match leaves
                        // SelectedOption null, and when several options share the index, the last
                        // one wins.
                        int defaultValue = 0;
                        bool isParstable = false;
                        if (inputMetadata.DefaultValue != null)
                        {
                            isParstable = int.TryParse(inputMetadata.DefaultValue, out defaultValue);
                        }

                        foreach (var option in inputMetadata.Options)
                        {
                            var dropDownItem = new DTSFDropdownItem
                            {
                                DisplayOrder = option.DisplayOrder,
                                Index = option.Index,
                                Text = _metadataService.TranslationMetadata.Get(option.Text)
                            };

                            dropdownInput.Options.Add(dropDownItem);

                            if (isParstable && dropDownItem.Index == defaultValue)
                            {
                                dropdownInput.SelectedOption = dropDownItem;
                            }
                        }
                    }
                    input = dropdownInput;
                    break;
                default:
                    input = new DTSFInput();
                    break;
            }

            input.Id = inputMetadata.Id;
            input.Type = inputMetadata.Type;
            input.ArgumentName = inputMetadata.ArgumentName;
            input.IsHidden = inputMetadata.IsHidden;
            input.DefaultValue = inputMetadata.DefaultValue;
            input.Action = inputMetadata.Action;
            // For a plain input, GetInputArguments sends Text, so its start argument is this
            // translated text until something changes it.
            input.Text = _metadataService.TranslationMetadata.Get(inputMetadata.TextMnemonic);
            input.DisplayOrder = inputMetadata.DisplayOrder;

            var parameterizedRelayCommand = new ParameterizedRelayCommand<object>(Execute_PerformAction, Execute_CanPerformAction);
            // Execute_PerformAction acts only on a DTSFInput, so the command carries this input as
            // its OverrideParameter. ReadInitialState replaces this command on the footer
            // start/stop button.
            parameterizedRelayCommand.OverrideParameter = input;
            input.PerformActionCommand = parameterizedRelayCommand;
            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}", new ReturnValue { Type = "DTSFInput", Value = input });
            return input;
        }

        /// <summary>
        /// Builds the title section with DisplayOrder 0 and, from the same Title metadata, the
        /// instruction section with DisplayOrder 1; the instruction is appended to Sections first.
        /// </summary>
        private void PopulateTitleSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateTitleSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            var titleSection = new DTSFTitleSection
            {
                DisplayOrder = 0,
                Type = DTSFFeatureSectionType.Title,
                Title = _metadataService.TranslationMetadata.Get(sectionMetadata.TitleMnemonic),
                SubTitle = _metadataService.TranslationMetadata.Get(sectionMetadata.SubTitleMnemonic)
            };

            PopulateInstructionSection(sectionMetadata);

            _feature.Sections.Add(titleSection);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Takes its description and instruction from the Title section's metadata; there is no
        /// separate builder for the Instruction section type.
        /// </summary>
        private void PopulateInstructionSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateTitleSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            var instructionSection = new DTSFInstructionSection
            {
                DisplayOrder = 1,
                Type = DTSFFeatureSectionType.Instruction,
                Description = _metadataService.TranslationMetadata.Get(sectionMetadata.DescriptionMnemonic),
                Instruction = _metadataService.TranslationMetadata.Get(sectionMetadata.InstructionMnemonic)
            };

            _feature.Sections.Add(instructionSection);

            MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Reads all monitor ids in one call, then keeps only parameters that
        /// _dataService.Parameters holds with a successful read status. An id whose read failed is
        /// left out of the section, and an empty list adds no section.
        /// </summary>
        protected virtual void PopulateMonitorSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateMonitorSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            if (sectionMetadata.Monitors.Count > 0)
            {
                var monitorSection = new DTSFMonitorSection()
                {
                    Type = DTSFFeatureSectionType.Monitors,
                    DisplayOrder = 3,
                    Monitors = new System.Collections.ObjectModel.ObservableCollection<IParameter>(),
                    IsReadOnly = true
                };

                // The return value is not used; the loop below looks each id up in
                // _dataService.Parameters, where it expects this read to have left its results.
                _dataService.Read(sectionMetadata.Monitors);
                
                foreach (var id in sectionMetadata.Monitors)
                {
                    if (_dataService.Parameters.TryGetParameter(id, out IParameter parameter) && parameter != null 
                        && parameter.ReadStatus.Status == Status.SUCCESS)
                    {
                        monitorSection.Monitors.Add(parameter);
                    }
                }

                _feature.Sections.Add(monitorSection);
            }

            MsgLogger.Instance.WriteLine(LogLevel.DEBUG, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Same steps as the monitor section, but for the Logs ids, with DisplayOrder 5 and type
        /// Logs, reusing DTSFMonitorSection as the container.
        /// </summary>
        protected virtual void PopulateLogSection(DTSFSectionMetadata sectionMetadata)
        {
            const string METHOD = nameof(PopulateLogSection);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(sectionMetadata), Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) }
                };
                MsgLogger.Instance.WriteLine(LogLevel.TRACE, TAG, METHOD, "Start {0}", args);
            }

            if (sectionMetadata.Logs.Count > 0)
            {
                var monitorSection = new DTSFMonitorSection()
                {
                    Type = DTSFFeatureSectionType.Logs,
                    DisplayOrder = 5,
                    Monitors = new ObservableCollection<IParameter>(),
                    IsReadOnly = true
                };

                _dataService.Read(sectionMetadata.Logs);

                foreach (var id in sectionMetadata.Logs)
                {
                    if (_dataService.Parameters.TryGetParameter(id, out IParameter parameter) && parameter != null 
                        && parameter.ReadStatus.Status == Status.SUCCESS)
                    {
                        monitorSection.Monitors.Add(parameter);
                    }
                }

                _feature.Sections.Add(monitorSection);
            }


            MsgLogger.Instance.WriteLine(LogLevel.DEBUG, TAG, METHOD, "End {0}");
        }

        /// <summary>
        /// Pulses ShouldBringIntoView: it is set true and then reset to false about 100 ms later,
        /// so the next call changes the value again. Requires ReadInitialState to have built
        /// _feature.
        /// </summary>
        public void BringStatusSectionIntoView()
        {
            DTSFStatusSection section = _feature.Sections.FirstOrDefault(x => x.Type == DTSFFeatureSectionType.Status) as DTSFStatusSection;
            if (section != null)
            {
                TryInvokeActiveDispatcher(() => section.ShouldBringIntoView = true);
                TryInvokeActiveDispatcher(async () =>
                {
                    await Task.Delay(100);
                    section.ShouldBringIntoView = false;
                });
            }
        }

        public override void Startup()
        {
            base.Startup();
            // Monitoring stopped at Shutdown is resumed while the routine is still running.
            if (IsTestRunning && !_monitorService.IsRunning)
                StartMonitoring();
        }

        public override void Shutdown()
        {
            // Polling stops before the base shutdown, while IsTestRunning keeps its value, so
            // Startup can resume monitoring if the routine is still running.
            StopMonitoring();
            base.Shutdown();
        }
    }
}
