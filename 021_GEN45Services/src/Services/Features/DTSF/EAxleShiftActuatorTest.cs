/*
 * Runs a two-step diagnostic test through named routines and shows the outcome in a results grid.
 * Starting the test calls an entry routine whose name ends with the operation id, using the option
 * chosen in a dropdown. On success it starts a background thread that polls a result routine about
 * once a second until a status output reports completion. The grid is then filled from that last
 * poll and made visible. Stopping asks the user to confirm, calls an exit routine and aborts the
 * poll thread. The shared IsTestRunning flag gates both the start/stop toggle and the poll loop,
 * and _shiftFaultInput has to be captured by PopulateInput before a start can pass its
 * precondition.
 */
using System.Runtime.CompilerServices;
using Common;
using Common.Models;
using Applications.Core;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GEN45Services.Services.Features.DTSF
{
    /// <summary>
    /// Extends DTSFService, reusing its feature model, metadata, data service and routine call
    /// overloads, and overrides its population, precondition and start/stop hooks.
    /// </summary>
    public class EAxleShiftActuatorTest : DTSFService
    {
        /// <summary>
        /// Text of the selected dropdown option, recorded when start inputs are built and appended
        /// to the status message when polling finishes with value "1" or "2".
        /// </summary>
        private string _shiftPositionLabel;
        /// <summary>
        /// Background thread running FetchResult. A successful stop aborts it if it is still alive,
        /// and it is replaced on each successful start.
        /// </summary>
        private Thread _fetchResultThread;
        private const string CLASS_NAME = nameof(EAxleShiftActuatorTest);
        /// <summary>
        /// Resolved from the service locator on each stop attempt. If that lookup fails, the field
        /// keeps whatever it already held.
        /// </summary>
        private IDialogService _dialogService;
        /// <summary>
        /// Last dropdown input returned by PopulateInput. The start precondition needs it to exist
        /// and to have a selected option.
        /// </summary>
        private DTSFDropdownInput _shiftFaultInput;

        /// <summary>
        /// Command that ReadInitialState attaches to the footer's Cancel item.
        /// </summary>
        public IRelayCommand<object> ResultCommand { get; private set; }

        public EAxleShiftActuatorTest(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
        }

        /// <summary>
        /// Builds the feature through the base class, then wires ResultCommand to the footer item
        /// whose Id is "Cancel". If there is no footer section or no such item, nothing is wired
        /// and the feature is returned unchanged.
        /// </summary>
        public override DTSFFeature ReadInitialState()
        {
            string METHOD_NAME = nameof(ReadInitialState);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);

            DTSFFeature feature = base.ReadInitialState() as DTSFFeature;

            //implement cancel
            var feaSec = _feature.Sections.Find(s => s.Type == DTSFFeatureSectionType.Footer) as DTSFFooterSection;
            if (feaSec != null)
            {
                DTSFInput oCancelInput = feaSec.Items.Find(e => e.Id == "Cancel");
                if (oCancelInput != null)
                {
                    oCancelInput.PerformActionCommand = ResultCommand;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(DTSFFeature), Value = feature }, null), LogLevel.Debug);

            return feature;
        }

        /// <summary>
        /// Adds a dropdown check to the base start rule. For example, before the user picks an
        /// option SelectedOption is null, so this returns false and StartStopTest returns a failed
        /// result without calling any routine.
        /// </summary>
        protected override bool CheckStartPrecondition()
        {
            return base.CheckStartPrecondition() && _shiftFaultInput != null && _shiftFaultInput.SelectedOption != null;
        }

        /// <summary>
        /// Adds one DataGrid section at display order 5, with one input per output metadata entry
        /// in the order they are listed. The section starts hidden and is only shown by
        /// ProcessOutputs after a finished poll. If there are no outputs, no section is added. An
        /// exception is logged, and the half-built section is never added to the feature.
        /// </summary>
        protected override void PopulateOutputSection(DTSFSectionMetadata sectionMetadata)
        {
            string METHOD_NAME = nameof(PopulateOutputSection);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = sectionMetadata, Name = nameof(sectionMetadata), Type = nameof(DTSFSectionMetadata) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            try
            {
                //Output section
                if (sectionMetadata.Outputs.Count > 0)
                {
                    DTSFInputSection outputSection = new DTSFInputSection()
                    {
                        Type = DTSFFeatureSectionType.InputSection_DataGrid,
                        DisplayOrder = 5,
                        Inputs = new List<DTSFInput>(),
                        IsVisible = false
                    };
                    foreach (var outputMeta in sectionMetadata.Outputs)
                    {                       
                        // This goes through the overridden PopulateInput, so any dropdown among
                        // the outputs also replaces _shiftFaultInput.
                        DTSFInput input = PopulateInput(outputMeta, sectionMetadata);
                        outputSection.Inputs.Add(input);
                    }
                    _feature.Sections.Add(outputSection);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", CLASS_NAME, METHOD_NAME, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);
        }

        /// <summary>
        /// Extends the base grid input with one row per child metadata entry, then binds its
        /// columns to row properties. Returns null when inputMetadata is null or when any step
        /// throws.
        /// </summary>
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string METHOD_NAME = nameof(PopulateGridInput);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = inputMetadata, Name = nameof(inputMetadata), Type = nameof(DTSFInputMetadata) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            try
            {
                if (inputMetadata != null)
                {
                    DTSFGRidInput gridInput = base.PopulateGridInput(inputMetadata) as DTSFGRidInput;

                    if (inputMetadata.Inputs.Count > 0)
                    {
                        // Rows are added in DisplayOrder. Each row's Id is later matched against
                        // routine output ids, so Ids must equal those output ids for results to
                        // appear.
                        foreach (var gridItem in inputMetadata.Inputs.OrderBy(input => input.DisplayOrder).ToList<DTSFInputMetadata>())
                        {
                            // Value starts empty and stays empty until UpdateGridItems finds a
                            // matching output.
                            gridInput.Items.Add(new GridItem()
                            {
                                Id = gridItem.Id,
                                Name = _metadataService.TranslationMetadata.Get(gridItem.TextMnemonic, TargetMetadataType.ReadTranslation),
                                Value = string.Empty
                            });
                        }
                    }
                    // Columns are matched by their translated header text. The BIT header binds to
                    // the row Id and the RESULT header to the row Value, and any other column
                    // keeps its base binding.
                    foreach (DTSFGridColumnInfo gridColInfo in gridInput.Columns)
                    {
                        if (gridColInfo.Name == _metadataService.TranslationMetadata.Get("TEXT_LBL_BIT", TargetMetadataType.ReadTranslation))
                        {
                            gridColInfo.BindingPropertyName = "Id";
                        }
                        else if (gridColInfo.Name == _metadataService.TranslationMetadata.Get("TEXT_LBL_RESULT", TargetMetadataType.ReadTranslation))
                        {
                            gridColInfo.BindingPropertyName = "Value";
                        }
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(DTSFGRidInput), Value = gridInput }, null), LogLevel.Debug);
                    return gridInput;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", CLASS_NAME, METHOD_NAME, null, null, ex), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);
            return null;
        }

        /// <summary>
        /// Start arguments are built from the current dropdown selections each time a test starts.
        /// </summary>
        protected override Dictionary<string, object> OnPrepareInputsForStart()
        {
            return GetInputArguments();
        }

        /// <summary>
        /// Maps each dropdown that has a selection from its ArgumentName to the option's Index. For
        /// example, an option with Index 2 gives { ArgumentName: 2 }. As a side effect it stores
        /// the option text for the final status message, and if several dropdowns have selections
        /// the last one wins. Two dropdowns sharing an ArgumentName make Dictionary.Add throw.
        /// </summary>
        private Dictionary<string, object> GetInputArguments()
        {
            string METHOD_NAME = nameof(GetInputArguments);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);
            Dictionary<string, object> dictInputs = new Dictionary<string, object>();

            // With no input arguments an empty dictionary is returned and the entry routine is
            // called without arguments.
            if (InputArguments.Count > 0)
            {
                foreach (DTSFInput input in InputArguments.Values)
                {                
                    var faultInput = input as DTSFDropdownInput;
                    if (faultInput != null && faultInput.SelectedOption != null)
                    {
                        dictInputs.Add(faultInput.ArgumentName, faultInput.SelectedOption.Index);
                        _shiftPositionLabel = faultInput.SelectedOption.Text;
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(Dictionary<string, object>), Value = dictInputs }, null), LogLevel.Debug);
            return dictInputs;

        }

        /// <summary>
        /// Stop arguments do not depend on what the user selected.
        /// </summary>
        protected override Dictionary<string, object> OnPrepareInputsForStop()
        {
            return GetInputArgumentsForStop();
        }
        /// <summary>
        /// Maps every dropdown's ArgumentName to the constant 1, whether or not an option is
        /// selected. Duplicate argument names throw here as well.
        /// </summary>
        private Dictionary<string, object> GetInputArgumentsForStop()
        {
            string METHOD_NAME = nameof(GetInputArgumentsForStop);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);
            Dictionary<string, object> dictInputs = new Dictionary<string, object>();

            if (InputArguments.Count > 0)
            {
                foreach (DTSFInput input in InputArguments.Values)
                {
                    var faultInput = input as DTSFDropdownInput;
                    if (faultInput != null)
                    {
                        dictInputs.Add(faultInput.ArgumentName, 1);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(Dictionary<string, object>), Value = dictInputs }, null), LogLevel.Debug);
            return dictInputs;

        }
        /// <summary>
        /// Toggles the test. When it is running and the stop rule passes, it asks for confirmation
        /// and on Yes calls the exit routine. When it is idle and the start rule passes, it calls
        /// the entry routine and launches polling. Every other case, a No answer, or an exception
        /// ends in the failed result at the bottom.
        /// </summary>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string METHOD_NAME = nameof(StartStopTest);
            DTSFResult result;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = input, Name = nameof(input), Type = nameof(DTSFInput) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            try
            {
                // The running check comes first, so a running test can only be stopped, never
                // started again.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    if (ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out IDialogService dialogService))
                    {
                        _dialogService = dialogService;
                    }

                    // The confirmation dialog defaults to Yes, and only a Yes answer leads to the
                    // exit routine.
                    DialogContext confimationDialog = new DialogContext(
                           _metadataService.TranslationMetadata.Get("TEXT_DTSF_QM_ANY_REPAIRS", TargetMetadataType.ReadTranslation),
                           MessageType.Information, ResultSelectionOptions.YesNo, DialogResult.Yes);
                    confimationDialog.Title = _metadataService.TranslationMetadata.Get("TEXT_MSG_CONFIRMATION", TargetMetadataType.Tag);

                    if (_dialogService.CreateDialog(confimationDialog).ShowDialog() == DialogResult.Yes)
                    {
                        // For example, an OperationId of 42 gives the routine name
                        // TSD_DTSF_LP_EXIT_42, sent with the constant stop arguments.
                        result = StartStopTest("TSD_DTSF_LP_EXIT_" + _metadata.OperationId, OnPrepareInputsForStop());
                        if (result.Success)
                        {
                            // The poll thread may already have ended by itself, so it is only
                            // aborted while alive.
                            if (_fetchResultThread != null && _fetchResultThread.IsAlive)
                            {
                                _fetchResultThread.Abort();
                            }
                            UpdateTestStatus(OperatinStatusMnemonic_UserAborted);
                        }
                        // A failed exit call leaves the test marked as running, so the user can
                        // try to stop it again.
                        IsTestRunning = !result.Success;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null,
                            new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.Debug);
                        return result;
                    }
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    // The in-process status is set before the entry routine is called, so it shows
                    // while the call is under way.
                    UpdateTestStatus(OperatinStatusMnemonic_InProcess);
                    // Hides the first DataGrid section so results from an earlier run are not
                    // shown while the new run is in progress.
                    _feature.Sections.Find(s => s.Type == DTSFFeatureSectionType.InputSection_DataGrid).IsVisible = false;
                    result = StartStopTest("TSD_DTSF_LP_ENTRY_" + _metadata.OperationId, OnPrepareInputsForStart());
                    // The running flag is set before the poll thread starts: the poll loop runs
                    // only while it is set.
                    IsTestRunning = result.Success;
                    if (result.Success)
                    {
                        // A background thread does not keep the process alive if the application
                        // exits while polling.
                        _fetchResultThread = new Thread(() => FetchResult()) { IsBackground = true };
                        _fetchResultThread.Start();
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null,
                       new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.Debug);
                    return result;
                }
            }
            catch (Exception ex)
            {
                // Any exception in either branch marks the operation as a logic error before
                // falling through to the failed result.
                UpdateTestStatus(OperatinStatusMnemonic_LogicError);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", CLASS_NAME, METHOD_NAME, null, null, ex), LogLevel.Error);
            }
            // Reached when neither branch's condition holds, when the user answers No, or after an
            // exception.
            result = new DTSFResult { Success = false };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null,
                new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Builds the input through the base class and remembers it if it is a dropdown. Because
        /// every dropdown overwrites the field, the start precondition checks only the last
        /// dropdown populated.
        /// </summary>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            string METHOD_NAME = nameof(PopulateInput);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);
            var dtsfInput = base.PopulateInput(inputMetadata, sectionMetadata);
            var dtsFDropdownInput = dtsfInput as DTSFDropdownInput;
            if (dtsFDropdownInput != null)
            {
                _shiftFaultInput = dtsFDropdownInput;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(DTSFInput), Value = dtsfInput }, null), LogLevel.Debug);
            return dtsfInput;
        }

        /// <summary>
        /// Body of the poll thread. It calls the result routine prefix plus the operation id with
        /// an empty argument set. The thread ignores both the FetchResultStart outcome and this
        /// method's own failed result.
        /// </summary>
        protected DTSFResult FetchResult()
        {
            string METHOD_NAME = nameof(FetchResult);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);

            try
            {
                FetchResultStart("TSD_DTSF_LP_RESULT_" + _metadata.OperationId, OnPrepareInputsForResult());
            }
            catch (Exception ex)
            {
                _fetchResultThread.Abort();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", CLASS_NAME, METHOD_NAME, null, null, ex), LogLevel.Error);
                UpdateTestStatus(OperatinStatusMnemonic_LogicError);
            }
            DTSFResult result = new DTSFResult { Success = false };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null,
                new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Calls the routine repeatedly while IsTestRunning holds and reads the output with id
        /// "_14D9F4F6" from each response. A value of "0" keeps polling, and "1" or "2" writes the
        /// translated lamp text plus the shift label as status and clears the flag. Once the loop
        /// ends, a non-zero return code from the last response is turned into an error result.
        /// Otherwise the grid is filled from that response and a success result is returned.
        /// </summary>
        protected DTSFResult FetchResultStart(string serviceName, Dictionary<string, object> args = null)
        {
            string METHOD_NAME = nameof(FetchResultStart);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = serviceName, Name = nameof(serviceName), Type = nameof(String) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            RoutineResponse response = null;
            // The loop also ends when a successful stop clears the flag from the UI path.
            while (IsTestRunning)
            {
                response = _dataService.Execute(serviceName, args, false);
                // A null response or missing OutputArg list gives a null param, so that iteration
                // changes nothing.
                ParameterValue param = response?.OutputArg?.FirstOrDefault(e => e.Id == "_14D9F4F6");
                if (param != null)
                {
                    // Any value other than "0", "1" or "2" leaves the flag as it is, so polling
                    // simply continues.
                    switch (param.Value.ToString())
                    {
                        case "0":
                            IsTestRunning = true;
                            break;
                        case "1":
                            // For example, if TEXT_SHIFT_LAMP translates to "Lamp" and the label
                            // is "P", the status becomes "Lamp P".
                            UpdateTestStatus(_metadataService.TranslationMetadata.Get("TEXT_SHIFT_LAMP", TargetMetadataType.ReadTranslation) + " " + _shiftPositionLabel);
                            IsTestRunning = false;
                            break;
                        case "2":
                            UpdateTestStatus(_metadataService.TranslationMetadata.Get("TEXT_SHIFT_LAMP", TargetMetadataType.ReadTranslation) + " " + _shiftPositionLabel);
                            IsTestRunning = false;
                            break;
                    }
                    // The one-second pause runs only after a response that contained the status
                    // output.
                    Thread.Sleep(1000);
                }
            }
            // Routine properties supply the enumeration metadata that GetEnumerationValue uses to
            // turn raw output values into translated text.
            RoutineProperties properties = (_dataService as GEN45DataService).GetRoutineProperties(serviceName);

            // The return code checked here comes from the final poll, not from earlier iterations.
            if (response.ReturnCode != 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exit", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Error);
                return HandleError(response.ReturnCode);
            }

            // The grid is only filled and shown when the final poll returned code 0.
            ProcessOutputs(response, properties);
            DTSFResult result = new DTSFResult { Success = true };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null,
                new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Turns a routine return code into a status mnemonic by looking up the Status section's
        /// StatusInfo entry whose Key equals the code. It falls back to the unknown-status mnemonic
        /// when the section or the entry is missing. For example, code 3 with an entry keyed 3 uses
        /// that entry's mnemonic, and the result carries ErrorDesc "3".
        /// </summary>
        private DTSFResult HandleError(int returnCode)
        {
            string METHOD_NAME = nameof(HandleError);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = nameof(returnCode), Value = returnCode, Type = nameof(Int32) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            string operationStatus = OperatinStatusMnemonic_Unknown;
            DTSFSectionMetadata sectionMetadata = _metadata.SectionInfo.Find(s => s.Type == DTSFFeatureSectionType.Status);
            if (sectionMetadata != null)
            {
                StatusInfoMetadata status = sectionMetadata.StatusInfo.Find(e => e.Key == returnCode);
                if (status != null)
                {
                    operationStatus = status.Mnemonic;
                }
            }
            // The status is updated before the result is returned, so the UI shows the mapped text
            // even though the poll thread discards the result.
            UpdateTestStatus(operationStatus);
            var result = new DTSFResult { Success = false, ErrorDesc = returnCode.ToString() };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null,
                new ReturnValue { Value = result, Type = nameof(DTSFResult) }, null), LogLevel.Debug);
            return result;
        }

        /// <summary>
        /// Fills every grid input in the first DataGrid section from the routine response, then
        /// makes that section visible.
        /// </summary>
        private void ProcessOutputs(RoutineResponse routineResponse, RoutineProperties properties)
        {
            string METHOD_NAME = nameof(ProcessOutputs);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = routineResponse, Name = nameof(routineResponse), Type = nameof(RoutineResponse) });
                arguments.Add(new Argument { Value = properties, Name = nameof(properties), Type = nameof(RoutineProperties) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }

            var section = _feature.Sections.Find(s => s.Type == DTSFFeatureSectionType.InputSection_DataGrid);

            // If the section is not a DTSFInputSection, no rows are updated, but the section is
            // still made visible below.
            if (section is DTSFInputSection outputSection)
            {
                foreach (var gridInput in outputSection.Inputs.OfType<DTSFGRidInput>())
                {
                    UpdateGridItems(gridInput, routineResponse, properties);
                }
            }
            section.IsVisible = true;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);

        }

        /// <summary>
        /// Copies response values into the rows whose Id equals an output arg Id. Rows with no
        /// matching output keep their previous Value, which is empty after PopulateGridInput.
        /// </summary>
        private void UpdateGridItems(DTSFGRidInput gridInput, RoutineResponse routineResponse, RoutineProperties properties)
        {

            string METHOD_NAME = nameof(UpdateGridItems);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = gridInput, Name = nameof(gridInput), Type = nameof(DTSFGRidInput) });
                arguments.Add(new Argument { Value = routineResponse, Name = nameof(routineResponse), Type = nameof(RoutineResponse) });
                arguments.Add(new Argument { Value = properties, Name = nameof(properties), Type = nameof(RoutineProperties) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            foreach (var gridItem in gridInput.Items)
            {
                var param = routineResponse.OutputArg.Find(e => e.Id == gridItem.Id);

                if (param != null)
                {
                    gridItem.Value = GetValue(param, properties);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);

        }

        /// <summary>
        /// Enumeration outputs are translated through the routine's enumeration metadata. Every
        /// other type is shown as its raw value's string form.
        /// </summary>
        private string GetValue(ParameterValue outputArg, RoutineProperties properties)
        {
            string METHOD_NAME = nameof(UpdateGridItems);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = outputArg, Name = nameof(outputArg), Type = nameof(ParameterValue) });
                arguments.Add(new Argument { Value = properties, Name = nameof(properties), Type = nameof(RoutineProperties) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            if (outputArg.Type == ValueDataType.enumeration)
            {
                string value = GetEnumerationValue(outputArg, properties);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(String), Value = value }, null), LogLevel.Debug);
                return value;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, null, null), LogLevel.Debug);
            return outputArg.Value.ToString();
        }

        /// <summary>
        /// Selects the routine property entries whose Id matches the output, flattens their
        /// enumerations, and picks the first one whose key, compared as a string, equals the output
        /// value. For example, value 1 against enumerations {0: A, 1: B} selects mnemonic B, which
        /// is then translated. If nothing matches, the mnemonic is null and null is passed to the
        /// translation lookup.
        /// </summary>
        private string GetEnumerationValue(ParameterValue outputArg, RoutineProperties properties)
        {
            string METHOD_NAME = nameof(GetEnumerationValue);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Value = outputArg, Name = nameof(outputArg), Type = nameof(ParameterValue) });
                arguments.Add(new Argument { Value = properties, Name = nameof(properties), Type = nameof(RoutineProperties) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Begin", CLASS_NAME, METHOD_NAME, arguments, null, null), LogLevel.Debug);
            }
            var stringValue = properties.OutputArgs.Where((e) => e.Id == outputArg.Id)
                .SelectMany((e) => e.Properties.Enumerations)
                .FirstOrDefault((e) => e.Key.ToString() == outputArg.Value.ToString())?.Mnemonic;

            string returnVal = _metadataService.TranslationMetadata.Get(stringValue, TargetMetadataType.ReadTranslation);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exit", CLASS_NAME, METHOD_NAME, null, new ReturnValue { Type = nameof(String), Value = returnVal }, null), LogLevel.Debug);
            return returnVal;
        }

        /// <summary>
        /// Builds a new empty dictionary on each call, so the result routine is polled without
        /// arguments.
        /// </summary>
        protected Dictionary<string, object> OnPrepareInputsForResult()
        {
            Dictionary<string, object> dictInputs = new Dictionary<string, object>();
            return dictInputs;
        }
    }
}
