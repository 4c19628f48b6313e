/*
 * Drives an installation angle calibration feature. A start/stop action toggles a background
 * calibration that writes value 0 through the WriteDID10DA routine, polls a routine's Progress
 * output once a second until it reaches a value that ends the loop, and then saves configuration
 * data. A separate reset command writes value 1 through the same routine. ReadInitialState must
 * run first, because it locates the ODS input, attaches the reset command to it and registers the
 * monitor callback. The UI-facing methods and the calibration thread both read and write the
 * shared flags IsTestRunning, buttonEnable, runRoutine and testComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using EltaNia;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;

namespace GEN45Services.Services.Features.DTSF
{
    /// <summary>
    /// Specializes DTSFService by overriding ReadInitialState, StartStopTest, StartMonitoring and
    /// Shutdown, and uses the inherited _feature, _dataService, _monitorService, _metadata and
    /// IsTestRunning members.
    /// </summary>
    class InstallationAngleCalibration : DTSFService
    {
        /// <summary>
        /// Holds the array element with Id "ODS" found in ReadInitialState. CanExecute_ResetCommand
        /// returns false while this is null, so the reset command stays disabled until
        /// ReadInitialState has run.
        /// </summary>
        private DTSFInput input;
        /// <summary>
        /// Gates ButtonResetRoutine_Clicked: when false, the reset writes nothing and returns a
        /// failure with an ErrorDesc. The calibration paths set it back to true when they finish.
        /// </summary>
        private bool buttonEnable = true;
        /// <summary>
        /// One of the two flags that let CanExecute_ResetCommand return true when no test is
        /// running. CheckInstalltionPosition sets it after a successful position check.
        /// </summary>
        private bool runRoutine = true;
        /// <summary>
        /// Set after a successful position check or a successful configuration save. It is the
        /// other flag that can enable the reset command.
        /// </summary>
        public bool testComplete = false;
        /// <summary>
        /// The input last passed to StartStopTest, kept so that ReadMonitorParameter can call
        /// StartStopTest again from the monitor callback.
        /// </summary>
        private DTSFInput currentInput;
        /// <summary>
        /// Counts monitor callbacks whose read left entries in triedIdentifiers.
        /// ReadMonitorParameter prompts the user when it reaches 3 and then sets it back to 0.
        /// </summary>
        private int count = 0;
        /// <summary>
        /// Background thread that runs StartTest. ButtonStartRoutine_Click aborts it if it is still
        /// alive when the user confirms a reset during a running test.
        /// </summary>
        private Thread startCalibrationThread;
        /// <summary>
        /// Class name passed as the tag in every log message.
        /// </summary>
        private string tag;
        /// <summary>
        /// The confirmation dialog created in ButtonStartRoutine_Click. StartTest closes it when
        /// calibration finishes, so a question still open at that point is dismissed.
        /// </summary>
        private IDialog dialog;

        /// <summary>
        /// Bound to the ODS input's PerformActionCommand in ReadInitialState;
        /// CanExecute_ResetCommand decides whether it is enabled.
        /// </summary>
        public IRelayCommand<Object> ResetCommand
        {
            get;
            private set;
        }

        #region "Constructors"

        /// <summary>
        /// Sets the flags to their starting values and wires ResetCommand to the reset handler and
        /// its enablement check. The ODS input is not looked up until ReadInitialState.
        /// </summary>
        public InstallationAngleCalibration(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            buttonEnable = true;
            runRoutine = true;

            tag = "InstallationAngleCalibration";

            ResetCommand = new RelayCommandBase<Object>((obj) => Execute_ResetCommand(obj), (obj) => CanExecute_ResetCommand(obj));
        }

        #endregion

        #region "Input Interface"

        /// <summary>
        /// Decides whether reset is available, checked in order: a missing ODS input or a running
        /// test gives false, otherwise runRoutine or testComplete gives true. Example: after
        /// ReadInitialState, with no test running and runRoutine still true, the result is true.
        /// Once ButtonStartRoutine_Click sets IsTestRunning, the result becomes false.
        /// </summary>
        private bool CanExecute_ResetCommand(Object obj)
        {
            string m_sMethodName = nameof(CanExecute_ResetCommand);

            // The entry message, which builds an argument list, is built only when Info logging is
            // enabled. The exit message is written without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName, new List<Argument> { new Argument { Name = "obj", Value = obj, Type = obj?.GetType().Name } }), LogLevel.Info);
            }

            bool canExecute = false;

            if (input != null)
            {
                if (IsTestRunning)
                {
                    canExecute = false;
                }
                else if (runRoutine)
                {
                    canExecute = true;
                }
                else if (testComplete)
                {
                    canExecute = true;
                }
                else
                {
                    canExecute = false;
                }
            }

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = "bool", Value = canExecute }), LogLevel.Info);

            return canExecute;
        }

        /// <summary>
        /// Scrolls the status section into view so the reset outcome is visible, then runs the
        /// reset. The returned result is not used further; the outcome reaches the user only
        /// through the status text.
        /// </summary>
        private void Execute_ResetCommand(Object obj)
        {
            BringStatusSectionIntoView();

            DTSFResult res = ButtonResetRoutine_Clicked();
        }

        #endregion

        #region "Input Functions"


        /// <summary>
        /// Lets the base build the feature, then finds the first element with Id "ODS" among all
        /// array inputs of all input sections and attaches ResetCommand to it. First throws
        /// InvalidOperationException when no such element exists, so the feature definition must
        /// contain one. Finally it registers ReadMonitorParameter as the monitor callback, so the
        /// monitor service can call it once monitoring runs.
        /// </summary>
        public override DTSFFeature ReadInitialState()
        {
            string m_sMethodName = nameof(ReadInitialState);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            DTSFFeature ret = base.ReadInitialState();

            //  Find the ODS input
            input = _feature.Sections.OfType<DTSFInputSection>()
                                            .SelectMany(e => e.Inputs)
                                            .OfType<DTSFArrayInput>()
                                            .SelectMany(e => e.Elements)
                                            .First(e => e.Id == "ODS");

            if (input != null)
            {
                input.PerformActionCommand = ResetCommand;
            }

            _monitorService.SetMonitorCallback(this.ReadMonitorParameter);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

            return ret;
        }

        /// <summary>
        /// Stops the monitor service if it is running. An exception while stopping is logged and
        /// not rethrown.
        /// </summary>
        public override void Shutdown()
        {
            string m_sMethodName = nameof(Shutdown);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            try
            {
                if (_monitorService.IsRunning)
                {
                    _monitorService.Stop();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
            }
        }

        /// <summary>
        /// Handles the feature's start/stop action. It remembers the input for
        /// ReadMonitorParameter, clears any message in the monitor section (such as the one
        /// ReadMonitorParameter sets), then toggles the test through ButtonStartRoutine_Click. If
        /// that throws, the exception is logged and a result with Success true is still returned.
        /// </summary>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string m_sMethodName = nameof(StartStopTest);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName, new List<Argument> { new Argument { Name = "input", Value = input, Type = input?.GetType().Name } }), LogLevel.Info);
            }

            {
                currentInput = input;

                // Find returns null when there is no monitor section, and the as cast yields null
                // for a section of another class, so the null check below covers both cases.
                DTSFMonitorSection inputSection = _feature.Sections.Find(e => e.Type == DTSFFeatureSectionType.Monitor) as DTSFMonitorSection;

                if (null != inputSection)
                {
                    inputSection.Message = new Message(string.Empty, MessageType.Undefined);
                }

                try
                {
                    DTSFResult res = ButtonStartRoutine_Click();

                    MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = res.GetType().Name, Value = res }), LogLevel.Info);

                    return res;
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
                }
            }

            DTSFResult ret = new DTSFResult { Success = true };

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

            return ret;
        }

        /// <summary>
        /// Registers the status parameter and every parameter listed for the monitor section. It
        /// starts the monitor service only if it is not already running, so a repeated call adds
        /// parameters again without a second start. Errors are logged and swallowed.
        /// </summary>
        protected override void StartMonitoring()
        {
            string m_sMethodName = nameof(StartMonitoring);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            try
            {
                _monitorService.AddParameter(_metadata.StatusParameterId);

                DTSFSectionMetadata sectionMetadata = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.Monitor);

                // A section without monitor metadata, or without a Monitors list, contributes only
                // the status parameter.
                if ((null != sectionMetadata) && (null != sectionMetadata.Monitors))
                {
                    foreach (string monitor in sectionMetadata.Monitors)
                    {
                        _monitorService.AddParameter(monitor);
                    }
                }

                if (!_monitorService.IsRunning)
                {
                    _monitorService.Start(256);
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
            }
        }

        #endregion

        #region "Interaction Logic"

        /// <summary>
        /// When buttonEnable is set, writes value 1 through the WriteDID10DA routine. A return code
        /// of 0 reports "Alignment Reset" and success; any other code reports "Failed to Reset" and
        /// failure. With buttonEnable false nothing is written and the failure carries an
        /// explanatory ErrorDesc. Unlike ButtonStartRoutine_Click, this checks ReturnCode rather
        /// than IsSuccesful and asks for no confirmation.
        /// </summary>
        private DTSFResult ButtonResetRoutine_Clicked()
        {
            string m_sMethodName = nameof(ButtonResetRoutine_Clicked);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            if (buttonEnable)
            {
                Dictionary<string, object> inputController1 = new Dictionary<string, object>()
                {
                    { "DID", 1 }
                };

                // Send DID call to ODS
                RoutineResponse writeResponse = _dataService.Execute("WriteDID10DA", inputController1);

                if (writeResponse.ReturnCode == 0)
                {
                    UpdateTestStatus("Alignment Reset");

                    DTSFResult ret = new DTSFResult { Success = true };

                    MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

                    return ret;
                }
                else
                {
                    UpdateTestStatus("Failed to Reset");

                    DTSFResult ret = new DTSFResult { Success = false };

                    MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

                    return new DTSFResult { Success = false };
                }
            }
            else
            {
                DTSFResult ret = new DTSFResult { Success = false, ErrorDesc = "Reset Button is currently disabled" };

                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

                return ret;
            }
        }

        /// <summary>
        /// Body of startCalibrationThread: awaits CalibrateInstallationAngle and then settles the
        /// UI state. On success with IsTestRunning still set, it stops monitoring, reports the
        /// stop, re-enables inputs, clears IsTestRunning and closes any open confirmation dialog.
        /// On success with IsTestRunning cleared, it starts monitoring again and marks the test
        /// running. On failure it stops monitoring, re-enables inputs and clears IsTestRunning.
        /// Exceptions are logged rather than propagated.
        /// </summary>
        private async void StartTest()
        {
            string m_sMethodName = nameof(StartTest);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            try
            {
                DTSFResult result = await CalibrateInstallationAngle();

                if (result.Success)
                {
                    if (IsTestRunning)
                    {
                        StopMonitoring();

                        UpdateTestStatus("Installation Alignment Stopped");

                        EnableDisableInputs(true);
                        // result.Success is true in this branch, so this sets IsTestRunning to
                        // false.
                        IsTestRunning = !result.Success;

                        if (dialog != null)
                        {
                            dialog.Close();
                        }
                    }
                    else
                    {
                        StartMonitoring();

                        UpdateTestStatus("Aligning Installation");

                        EnableDisableInputs(false);
                        // Likewise, result.Success is true here, so this sets IsTestRunning to
                        // true.
                        IsTestRunning = result.Success;
                    }
                }
                else
                {
                    StopMonitoring();

                    EnableDisableInputs(true);
                    IsTestRunning = false;

                    if (dialog != null)
                    {
                        dialog.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exit method", tag, m_sMethodName), LogLevel.Info);
        }

        /// <summary>
        /// Toggles the test. With no test running, it starts monitoring, shows "Aligning
        /// Installation", disables inputs, sets IsTestRunning and launches StartTest on a
        /// background thread, so the caller returns at once. With a test running, it asks whether
        /// to reset; on Yes it writes value 0 through WriteDID10DA and, if the write succeeds,
        /// aborts the calibration thread, stops monitoring and restores the inputs. The returned
        /// result is Success true on every path, including a No answer or a failed write.
        /// </summary>
        private DTSFResult ButtonStartRoutine_Click()
        {
            string m_sMethodName = nameof(ButtonStartRoutine_Click);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            DTSFResult ret = new DTSFResult { Success = true };

            if (IsTestRunning)
            {
                IDialogService dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();

                DialogContext dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get("Reset installation angle settings?"), MessageType.Question, ResultSelectionOptions.YesNo, Applications.Core.DialogResult.Yes)
                {
                    Title = _metadataService.TranslationMetadata.Get("Warning", TargetMetadataType.Title)
                };

                // Stored in the dialog field rather than a local, so StartTest can close it if
                // calibration finishes while the question is still open.
                dialog = dialogService.CreateDialog(dialogContext);

                // Ask if we want to reset the DIDs
                if (dialog.ShowDialog() == Applications.Core.DialogResult.Yes)
                {
                    try
                    {
                        Dictionary<string, object> inputController1 = new Dictionary<string, object>()
                        {
                            { "DID", 0 }
                        };

                        // Send DID call to ODS
                        RoutineResponse writeResponse = _dataService.Execute("WriteDID10DA", inputController1);

                        // Only a successful write stops the test; after a failed write the state
                        // is left unchanged and the test keeps running.
                        if (writeResponse.IsSuccesful)
                        {
                            if (startCalibrationThread != null && startCalibrationThread.IsAlive)
                            {
                                startCalibrationThread.Abort();
                            }

                            StopMonitoring();

                            UpdateTestStatus("Installation Alignment Stopped");

                            EnableDisableInputs(true);
                            IsTestRunning = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
                    }
                }
            }
            else
            {
                // Start the test
                StartMonitoring();

                UpdateTestStatus("Aligning Installation");

                EnableDisableInputs(false);
                // IsTestRunning is set before the thread starts, so StartTest sees it as true when
                // calibration returns and takes its stopping branch.
                IsTestRunning = true;

                // IsBackground lets the process exit without waiting for a calibration that is
                // still polling.
                startCalibrationThread = new Thread(StartTest)
                {
                    IsBackground = true
                };
                startCalibrationThread.Start();
            }

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

            return ret;
        }

        /// <summary>
        /// Writes value 0 through WriteDID10DA and checks both the routine's ReturnCode and its
        /// ReturnCode output argument. If either is non-zero, it returns the result of
        /// CheckInstalltionPosition instead of calibrating. Otherwise it polls
        /// StartRoutineByLocalIdentifier16 until the Progress output reaches a value that ends the
        /// loop. The polling uses Thread.Sleep, so it blocks the calling thread for the whole
        /// calibration.
        /// </summary>
        private async Task<DTSFResult> CalibrateInstallationAngle()
        {
            string m_sMethodName = nameof(CalibrateInstallationAngle);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            try
            {
                Dictionary<string, object> inputController1 = new Dictionary<string, object>()
                {
                    { "DID", 0 }
                };

                // Routine module writes the 16 bit integer to routine input id
                RoutineResponse writeResponse = _dataService.Execute("WriteDID10DA", inputController1);

                ParameterValue rcValue = writeResponse.OutputArg?.FirstOrDefault(e => e.Id == "ReturnCode");

                // Example: ReturnCode 0 with output ReturnCode 0 goes on to polling, while
                // ReturnCode 0 with output 1 goes to the position check.
                if (writeResponse.ReturnCode != 0 || Convert.ToDouble(rcValue.Value) != 0)
                {
                    return CheckInstalltionPosition();
                }

                // Exits only through a return: a failing routine call, a Progress value of 0, 1,
                // 3, 4 or 5, or an exception. Example: readings with Progress 2, 2 and then 1
                // sleep twice for a second each and then return the result of SaveConfigData.
                while (true)
                {
                    RoutineResponse reading = _dataService.Execute("StartRoutineByLocalIdentifier16", null);

                    // A non-zero routine code ends calibration. A PCMActiveSpeedState raw value of
                    // 0 selects the standstill message; any other value, or a null parameter,
                    // selects the generic failure. Both return the routine code as ErrorDesc and
                    // re-enable the reset button.
                    if (reading.ReturnCode != 0)
                    {
                        IParameter pcmParam = _dataService.Read("PCMActiveSpeedState", ReadWriteFlags.AllowInvalidRange, true);

                        if (pcmParam != null && Convert.ToInt32(pcmParam.RawValue.Value) == 0)
                        {
                            UpdateTestStatus("Standstill NOT Detected");
                            buttonEnable = true;

                            return new DTSFResult { Success = false, ErrorDesc = reading.ReturnCode.ToString() };
                        }

                        UpdateTestStatus("Failed to Align Installation");
                        buttonEnable = true;

                        return new DTSFResult { Success = false, ErrorDesc = reading.ReturnCode.ToString() };
                    }

                    ParameterValue progressvalue = reading.OutputArg?.FirstOrDefault(e => e.Id == "Progress");

                    // Progress is compared as a double, so a value such as 2.5 matches no case and
                    // falls to default, which waits and polls again just like 2.
                    switch (Convert.ToDouble(progressvalue.Value))
                    {
                        // Values 0, 3, 4 and 5 are handled identically: each logs an error and
                        // fails through HandleCalibrationFailure.
                        case 0:
                            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName), LogLevel.Error);
                            return HandleCalibrationFailure(reading);

                        // The only case that completes calibration. The save result decides
                        // Success, so a failed save still fails the test.
                        case 1:
                            buttonEnable = true;
                            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Calibration Succesful", tag, m_sMethodName), LogLevel.Info);

                            DTSFResult saveDidRes = await SaveConfigData();

                            return saveDidRes;

                        case 2:
                            Thread.Sleep(1000);
                            continue;

                        case 3:
                            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName), LogLevel.Error);
                            return HandleCalibrationFailure(reading);

                        case 4:
                            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName), LogLevel.Error);
                            return HandleCalibrationFailure(reading);

                        case 5:
                            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName), LogLevel.Error);
                            return HandleCalibrationFailure(reading);

                        default:
                            Thread.Sleep(1000);
                            continue;
                    }
                }
            }
            catch (ThreadAbortException ex)
            {
                // Reached when startCalibrationThread.Abort interrupts the polling. No status
                // update is made here; ButtonStartRoutine_Click reports the stop after calling
                // Abort.
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Thread abort exception thrown", tag, m_sMethodName, null, null, ex), LogLevel.Error);

                return new DTSFResult { Success = false };
            }
            catch (Exception ex)
            {
                // Any other exception reports failure to the user, then falls through to the
                // failure result below.
                UpdateTestStatus("Failed to Align Installation");

                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
            }

            // Reached only after the general exception handler, because every path inside the try
            // returns.
            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName), LogLevel.Error);

            DTSFResult createError = new DTSFResult { Success = false };

            return createError;
        }

        /// <summary>
        /// Shared failure path for Progress values that end calibration: it reports failure,
        /// re-enables the reset button and returns the routine's ReturnCode as ErrorDesc. The
        /// reading passed in had ReturnCode 0, since non-zero codes return earlier, so ErrorDesc is
        /// "0" here.
        /// </summary>
        private DTSFResult HandleCalibrationFailure(RoutineResponse resultResponse)
        {
            string m_sMethodName = nameof(HandleCalibrationFailure);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            UpdateTestStatus("Failed to Align Installation");
            buttonEnable = true;

            DTSFResult ret = new DTSFResult
            {
                Success = false,
                ErrorDesc = resultResponse.ReturnCode.ToString()
            };

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

            return ret;
        }

        /// <summary>
        /// Runs when the initial DID write is rejected. It fails with "Standstill NOT Detected" if
        /// PCMActiveSpeedState has raw value 0; otherwise it runs StartRoutineByLocalIdentifier16
        /// once and inspects Progress. Progress 1 sets runRoutine, testComplete and buttonEnable
        /// and reports "Position Check Successful". Every path here returns Success false, so
        /// StartTest still takes its failure branch: it stops monitoring and re-enables inputs.
        /// </summary>
        private DTSFResult CheckInstalltionPosition()
        {
            string m_sMethodName = nameof(CheckInstalltionPosition);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            try
            {
                // Check to see whether the vehicle is positioned correctly.
                IParameter pcmParam = _dataService.Read("PCMActiveSpeedState", ReadWriteFlags.AllowInvalidRange, true);

                // A null parameter or a null raw value skips the standstill check and goes
                // straight to the routine.
                if (pcmParam != null)
                {
                    if (pcmParam.RawValue != null && Convert.ToInt32(pcmParam.RawValue.Value) == 0)
                    {
                        UpdateTestStatus("Standstill NOT Detected");

                        DTSFResult ret = new DTSFResult { Success = false };

                        MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Error);

                        return ret;
                    }
                }

                RoutineResponse stopVehicle = _dataService.Execute("StartRoutineByLocalIdentifier16", null);

                if (stopVehicle.ReturnCode == 0)
                {
                    ParameterValue stopVehicleResult = stopVehicle.OutputArg?.FirstOrDefault(e => e.Id == "Progress");

                    // Check to see if Vehicle Stop was successful
                    if (Convert.ToDouble(stopVehicleResult.Value) == 1)
                    {
                        UpdateTestStatus("Position Check Successful");
                        runRoutine = true;

                        testComplete = true;
                        buttonEnable = true;

                        CanExecute_ResetCommand(new object());
                        DTSFResult ret = new DTSFResult { Success = false, ErrorDesc = stopVehicle.ReturnCode.ToString() };

                        MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Error);

                        return ret;
                    }
                    else
                    {
                        UpdateTestStatus("Failed to Align Installation");
                        buttonEnable = true;


                        DTSFResult ret = new DTSFResult { Success = false, ErrorDesc = stopVehicle.ReturnCode.ToString() };

                        MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown",tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Error);

                        return ret;
                    }
                }
                else
                {
                    UpdateTestStatus("Failed to Align Installation");
                    buttonEnable = true;

                    DTSFResult ret = new DTSFResult { Success = false, ErrorDesc = stopVehicle.ReturnCode.ToString() };

                    MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Error);

                    return ret;
                }
            }
            catch (Exception ex)
            {
                UpdateTestStatus("Failed to Align Installation");

                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);

                // An exception during the read or the routine call gives an empty ErrorDesc,
                // unlike the code-based ErrorDesc on the other failure paths. buttonEnable is left
                // unchanged here.
                DTSFResult ret = new DTSFResult { Success = false, ErrorDesc = "" };

                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown",tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Error);

                return ret;
            }
        }

        /// <summary>
        /// Awaits SaveConfigurationData on the data service. Return code 0 reports success and sets
        /// testComplete, which enables reset whenever no test is running. Any other code reports
        /// failure with the code as ErrorDesc.
        /// </summary>
        private async Task<DTSFResult> SaveConfigData()
        {
            string m_sMethodName = nameof(SaveConfigData);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);

            RoutineResponse routRes = null;

            // The save is performed only through the IZenvivanUDSDataService interface. For any
            // other data service, routRes stays null.
            if (_dataService is IZenvivanUDSDataService zenvivanDataService)
            {
                routRes = await zenvivanDataService.SaveConfigurationData();
            }

            if (routRes.ReturnCode == 0)
            {
                UpdateTestStatus("Sucessfully Set Installation Angle");
                testComplete = true;

                CanExecute_ResetCommand(new object());
                DTSFResult ret = new DTSFResult { Success = true };

                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Info);

                return ret;
            }
            else
            {
                UpdateTestStatus("Failed to Save Installation Calibration");

                DTSFResult ret = new DTSFResult { Success = false, ErrorDesc = routRes.ReturnCode.ToString() };

                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception Thrown",tag, m_sMethodName, null, new ReturnValue { Type = ret.GetType().Name, Value = ret }), LogLevel.Error);

                return ret;
            }
        }

        #endregion

        #region
        /// <summary>
        /// Monitor callback registered in ReadInitialState. Each call reads PCMActiveSpeedState and
        /// increments count whenever the read leaves entries in triedIdentifiers; on the third such
        /// call it asks whether to reset. Yes stops monitoring and sets the monitor section
        /// message, which StartStopTest clears on its next call. No calls StartStopTest with
        /// currentInput: while a test is running, this shows the reset question again, and
        /// otherwise it starts a new calibration.
        /// </summary>
        protected virtual void ReadMonitorParameter()
        {
            string m_sMethodName = nameof(ReadMonitorParameter);

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Enter method", tag, m_sMethodName), LogLevel.Info);
            List<string> identifiersToRead = new List<string>();
            // Created fresh on every call, so count advances only on calls whose own read adds
            // entries to it.
            List<string> triedIdentifiers = new List<string>();
            try
            {
                identifiersToRead.Add("PCMActiveSpeedState");
                _dataService.Read(identifiersToRead, ref triedIdentifiers, ReadWriteFlags.RawAndPhysical, true);

                //For checking the monitoring along with feature actions
                if (triedIdentifiers.Count > 0)
                {
                    count++;
                }

                // Exact match at 3: count is reset right after the prompt, so the prompt recurs on
                // every third qualifying call.
                if (count == 3)
                {
                    IDialogService dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
                    DialogContext dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get("Reset installation angle settings?"), MessageType.Question, ResultSelectionOptions.YesNo, Applications.Core.DialogResult.Yes);

                    dialogContext.Title = _metadataService.TranslationMetadata.Get("Warning", TargetMetadataType.Title);

                    // A local dialog, separate from the dialog field, so StartTest never closes
                    // this one.
                    Applications.Core.IDialog dialog = dialogService.CreateDialog(dialogContext);
                    if (dialog.ShowDialog() == Applications.Core.DialogResult.Yes)
                    {
                        StopMonitoring();
                        DTSFMonitorSection monitor = _feature.Sections.Find(e => e.Type == DTSFFeatureSectionType.Monitor) as DTSFMonitorSection;

                        if (null != monitor)
                        {
                            monitor.Message = new Message(_metadataService.TranslationMetadata.Get("PTS not in position"), MessageType.Error);
                        }
                    }
                    else
                    {
                        StartStopTest(currentInput);
                    }
                    count = 0;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Error, "Exception", tag, m_sMethodName, null, null, ex), LogLevel.Error);
            }

            MsgLogger.Instance.WriteLine( Conversions.BuildLogMsg( LogLevel.Info, "Exit method", tag, m_sMethodName), LogLevel.Info);
        }
        #endregion
    }
}
