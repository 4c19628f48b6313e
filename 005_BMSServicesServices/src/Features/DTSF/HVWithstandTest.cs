using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BaseServices.Services;
using MetadataServices.Metadata;
using CommServices.Services.Comms;
using EltaNia;
using EltaNia.Models;
using EltaNia.Models.Metadata;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using Applications.Core;
using Common.Models;
using Common;

namespace BMSServices.Services.Features.DTSF
{
    class HVWithstandTest : BMSDTSFService
    {
        private bool _isButtonClickCanceled = false;
        private DTSFInput _laebelInputField;
        private bool _isTestRunning = false;

        /// <summary>
        /// Gets the start sequence command.
        /// </summary>
        /// <value>
        /// The start sequence command.
        /// </value>
        public IRelayCommand<object> StartSequenceCommand { get; private set; }

        /// <summary>
        /// Gets the stop sequence command.
        /// </summary>
        /// <value>
        /// The stop sequence command.
        /// </value>
        public IRelayCommand<object> StopSequenceCommand { get; private set; }

        private readonly string _className;

        /// <summary>
        /// Initializes a new instance of the <see cref="HVWithstandTest"/> class.
        /// </summary>
        /// <param name="featureId">The feature identifier.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        public HVWithstandTest(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            _className = "HVWithstandTest";
            StartSequenceCommand = new RelayCommandBase<object>(StartSequenceExecute, StartSequenceCanExecute);
            StopSequenceCommand = new RelayCommandBase<object>(StopSequenceExecute, StopSequenceCanExecute);
        }

        /// <summary>
        /// When overridden in a derived class, returns whether or not the <see cref="T:System.Windows.Input.RelayCommand"/> can run in its current state.
        /// </summary>
        /// <param name="e">The data used by the command.</param>
        private bool StartSequenceCanExecute(object e)
        {
            // Start is allowed only while IsTestRunning is true and this feature's own test is not
            // active. Stop below requires the opposite state of _isTestRunning.
            return IsTestRunning && !_isTestRunning;
        }

        /// <summary>
        /// When overridden in a derived class, defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="e">The data used by the command.</param>
        private async void StartSequenceExecute(object e)
        {
            await StartRoutineButtonClicked();
        }

        /// <summary>
        /// When overridden in a derived class, returns whether or not the <see cref="T:System.Windows.Input.RelayCommand"/> can run in its current state.
        /// </summary>
        /// <param name="e">The data used by the command.</param>
        private bool StopSequenceCanExecute(object e)
        {
            return IsTestRunning && _isTestRunning;
        }

        /// <summary>
        /// When overridden in a derived class, defines the method to be called when the command is invoked.
        /// </summary>
        /// <param name="e">The data used by the command.</param>
        private async void StopSequenceExecute(object e)
        {
            await StopRoutineButtonClicked();
        }

        /// <summary>
        /// Populates the input.
        /// </summary>
        /// <param name="inputMetadata">The input metadata.</param>
        /// <param name="sectionMetadata">The section metadata.</param>
        /// <returns>populated input</returns>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            string methodName = "PopulateInput";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName));
            var ret = base.PopulateInput(inputMetadata, sectionMetadata);
            DTSFArrayInput arrayInput = ret as DTSFArrayInput;

            if (arrayInput != null)
            {
                foreach (DTSFInput subInput in arrayInput.Elements)
                {
                    // Elements may contain null entries. The null-conditional operator skips them
                    // instead of throwing.
                    switch (subInput?.Id)
                    {
                        case "StartPerformButton":
                            // Only these two ids are bound to commands. Other array elements keep
                            // the command given by the base class.
                            subInput.PerformActionCommand = StartSequenceCommand;
                            break;
                        case "StopPerformButton":
                            subInput.PerformActionCommand = StopSequenceCommand;
                            break;
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodExit, _className, methodName, null, new ReturnValue { Type = buildin_type_string, Value = ret }));
            return ret;
        }

        /// <summary>
        /// Populates the label.
        /// </summary>
        /// <param name="countText">The count text.</param>
        private void PopulateLabel(string countText)
        {
            string methodName = "PopulateLabel";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Common.Models.Argument { Name = "countText", Value = countText, Type = buildin_type_string});
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName, args));
            }
            // The label reads as the remaining seconds, then " c ", then the translated
            // DURING_TESTING text. For example, 45 becomes "45 c " followed by that text.
            var sec_label = countText + " c " + _metadataService.TranslationMetadata.Get("DURING_TESTING", TargetMetadataType.SERVICE);
            // The label is null until PopulateOutputSection has created it, so this check keeps a
            // countdown call from throwing.
            if (_laebelInputField != null)
            {
                _laebelInputField.Text = sec_label;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodExit, _className, methodName));
        }

        /// <summary>
        /// Starts the routine button clicked.
        /// </summary>
        public async Task<DTSFResult> StartRoutineButtonClicked()
        {
            string methodName = "StartRoutineButtonClicked";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName));

            // Set before the start request, so StartSequenceCanExecute turns false and a second
            // start cannot begin while this one is pending.
            _isTestRunning = true;
            UpdateTestStatus(BMSStatusKeyMetadata.Key2);

            // The diagnostic request runs on a worker thread. This keeps the blocking Execute call
            // off the caller's thread.
            int ret = await Task.Run((Func<int>)Start_Routine);
            if (ret == 0)
            {
                // The flag is reset only after a successful start. If it were left true from an
                // earlier stop, the polling loop would exit after its first pass.
                _isButtonClickCanceled = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodExit, _className, methodName));
                return await ExecuteResultsRoutine();
            }

            // The start failed, so the running flag is cleared again to let the user retry.
            _isTestRunning = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, strmsg_ErrorMsg, _className, methodName));
            return ReportError(ret);
        }

        /// <summary>
        /// Executes the results routine.
        /// </summary>
        /// <returns></returns>
        private async Task<DTSFResult> ExecuteResultsRoutine()
        {
            string methodName = "ExecuteResultsRoutine";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName));

            //poll the results once a second for up to 60 seconds
            int secs = 0;
            int error_code;
            bool inProgress;
            do
            {
                // secs is incremented before the wait, so the first label shows 59 and the last
                // shows 0. The loop body runs at most 60 times, one second each.
                secs++;
                // This waits roughly one second, in ten 100 ms delays. Task.Delay is awaited, so
                // the calling thread is not blocked during the wait.
                for (int waite = 0; waite < 10; waite++)
                {
                    await Task.Delay(100);
                }
                PopulateLabel((60 - secs).ToString());
                RoutineResponse response = await Task.Run((Func<RoutineResponse>)Get_Results);

                error_code = response.ReturnCode;
                // inProgress reflects only the final poll. With no output arguments it is false,
                // so a non-zero return code with an empty output falls through to ReportError.
                inProgress = response.OutputArg != null && response.OutputArg.Count > 0 ? response.OutputArg[0].Value.ToString()== fetch_in_progress : false;
            }
            while (secs != 60 && error_code == 0 && !_isButtonClickCanceled);

            // Reached when the loop ran its full 60 passes, or when the last poll still reported
            // fetch_in_progress. Both count as a finished test, so success is returned even though
            // no result value is checked.
            if (secs == 60 || inProgress)
            {
                UpdateTestStatus(BMSStatusKeyMetadata.Key1); // not running
                // As in PopulateLabel, _laebelInputField is null when the output section had no
                // output, so it is checked before use.
                if (_laebelInputField != null)
                {
                    _laebelInputField.Text = string.Empty;
                }
                _isTestRunning = false;

                DTSFResult result_success = new DTSFResult { Success = true };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodExit, _className, methodName, null, new ReturnValue { Type = buildin_type_object, Value = result_success }));
                return result_success;
            }
            else if (_isButtonClickCanceled)
            {
                if (_laebelInputField != null)
                {
                    _laebelInputField.Text = string.Empty;
                }
                DTSFResult result_success = new DTSFResult { Success = true };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodExit, _className, methodName, null, new ReturnValue { Type = buildin_type_object, Value = result_success }));
                return result_success;
            }

            if (_laebelInputField != null)
            {
                _laebelInputField.Text = string.Empty;
            }
            _isTestRunning = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, strmsg_ErrorMsg, _className, methodName));
            return ReportError(error_code);
        }

        /// <summary>
        /// Reports the error.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        private DTSFResult ReportError(int errorCode)
        {
            string methodName = "ReportError";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Common.Models.Argument { Name = "errorCode", Value = errorCode, Type = buildin_type_int });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName, args));
            }

            // Key13 is the fallback status, used when the test status section is missing or has no
            // entry whose Key equals errorCode.
            string displayErrorMsg = StatusKeyMetadata.Key13;
            var sectionMetadata = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.TestStatusSection);
            if (sectionMetadata != null)
            {
                var inputMetadata = sectionMetadata.StatusInfo.Find(e => e.Key == errorCode);
                if (inputMetadata != null)
                {
                    displayErrorMsg = inputMetadata.Mnemonic;
                }
            }

            UpdateTestStatus(displayErrorMsg);

            // ErrorDesc carries the raw numeric code. The configured mnemonic is shown only
            // through the test status.
            var result = new DTSFResult { Success = false, ErrorDesc = errorCode.ToString() };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, strmsg_MethodExit, _className, methodName, null, new ReturnValue { Type = buildin_type_object, Value = result }));
      
            return result;
        }

        /// <summary>
        /// Stops the routine button clicked.
        /// </summary>
        public async Task<DTSFResult> StopRoutineButtonClicked()
        {
            string methodName = "StopRoutineButtonClicked";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName));
            UpdateTestStatus(BMSStatusKeyMetadata.Key2);

            int ret = await Task.Run((Func<int>)Stop_Routinte);
            if (ret == 0)
            {
                // Setting the flag makes the polling loop in ExecuteResultsRoutine exit at its
                // next check.
                _isButtonClickCanceled = true;
                _isTestRunning = false;
                UpdateTestStatus(BMSStatusKeyMetadata.Key1); //not running
                var result = new DTSFResult { Success = true };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodExit, _className, methodName, null, new ReturnValue { Type = buildin_type_object, Value = result }));
                return result;
            }
            else
            {
                // When the stop fails, the flag stays false and polling continues. _isTestRunning
                // also stays true, so the stop command remains available for another try.
                _isButtonClickCanceled = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, strmsg_ErrorMsg, _className, methodName));
                return ReportError(ret);
            }
        }

        /// <summary>
        /// Populates the output section.
        /// </summary>
        /// <param name="sectionMetadata">The section metadata.</param>
        protected override void PopulateOutputSection(DTSFSectionMetadata sectionMetadata)
        {
            string methodName = "PopulateOutputSection";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFO))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Common.Models.Argument { Name = "sectionMetadata", Value = sectionMetadata, Type = buildin_type_int });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, strmsg_MethodEntry, _className, methodName, args));
            }
            try
            {

                // An output section is added only when metadata lists outputs. Any exception here
                // is logged and swallowed, and the section is not added.
                if (sectionMetadata.Outputs.Count > 0)
                {
                    DTSFInputSection section = new DTSFInputSection
                    {
                        Type = DTSFFeatureSectionType.MessageSection,
                        DisplayOrder = 5,
                        Inputs = new List<DTSFInput>(),
                        IsVisible = true
                    };

                    foreach (var metadata in sectionMetadata.Outputs)
                    {
                        var label = this.PopulateInput(metadata, sectionMetadata);
                        label.IsReadOnly = true;
                        section.Inputs.Add(label);
                        // When there are several outputs, only the last one created becomes the
                        // countdown label.
                        _laebelInputField = label;
                    }

                    _feature.Sections.Add(section);
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, strmsg_WARN_Msg, _className, methodName, null, null, e));
            }
        }

        /// <summary>
        /// Checks the stop precondition. Should not call stop when test is not running
        /// </summary>
        /// <returns></returns>
        protected override bool CheckStopPrecondition()
        {
            // Stop is permitted only when no withstand test is active. It returns true once
            // _isTestRunning is false.
            return !_isTestRunning;
        }

        /// <summary>
        /// Starts the routine.
        /// </summary>
        private int Start_Routine()
        {
            var response = _dataService.Execute("SET_HV_OUTPUT_ENABLE_AND_HV_ISO");
            return response.ReturnCode;
        }

        /// <summary>
        /// Gets the results.
        /// </summary>
        private RoutineResponse Get_Results()
        {
            return _dataService.Execute("READ_HV_OUTPUT_ISO_ENABLE_CONTROL_SETTING_AND_LEAKAGE_CURRENT");
        }

        /// <summary>
        /// Stops the routine.
        /// </summary>
        private int Stop_Routinte()
        {
            var response = _dataService.Execute("SET_HV_OUTPUT_DISABLE_AND_HV_NON_ISO");
            return response.ReturnCode;
        }
    }
}
