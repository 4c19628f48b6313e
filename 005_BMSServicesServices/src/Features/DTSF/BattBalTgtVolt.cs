/*
 * Runs a battery balancing sequence from a feature screen. It reads three parameters into display
 * fields, takes a target voltage from a text field, and drives an initialize, result and stop
 * routine through the data service. StartStopTest turns the test on or off. Starting it fills the
 * fields through PopulateLabels, and PopulateInput attaches the two relay commands to the sequence
 * start and stop elements. The start command scales the voltage, sends it as two bytes, then polls
 * the result routine once a second until a status marker, an error code or a stop ends the loop.
 * IsTestRunning and Cancelcmd together decide which of the two sequence buttons can run.
 */
using System;
using System.Collections.Generic;
using BMSServices.Services.Features.DTSF;
using EltaNia.Services.DTSF;
using Common.Models;
using EltaNia.Services;
using Applications.Core;
using BaseServices.Services;
using MetadataServices.Metadata;
using EltaNia.Models.Metadata;
using Common;
using EltaNia.Models.Feature.DTSF;
using CommServices.Services.Comms;
using BaseServices.Models;
using System.Threading.Tasks;
using System.Threading;

namespace BMSServices.Services.Features.DTSF
{
    internal class BattBalTgtVolt : DTSFService
    {
        /// <summary>
        /// Pattern attached to the target-voltage field. It requires four or five digits after the
        /// decimal point. The parse in ButtonStartRoutine_Click applies a separate range of 0 up to,
        /// not including, 6.5536, so an entry this pattern accepts can still be rejected there.
        /// </summary>
        private readonly string strTargetVoltValidationRegex = @"^65\.5360+|^6{1}(5\.[0-4]{1}\d{4,5}$)|^6{1}[0-4]{1}([.]{1})\d{4,5}$|^[0-5]{1}[0-9]{1}([.]{1})\d{4,5}$|^[1-9]{1}([.]{1})\d{4,5}$|^([1-9]{1})?[0-9]{1}[.]{1}\d{4,5}$";
        /// <summary>
        /// Attached to the sequence-start element by PopulateInput. It can run only while the test
        /// is running and no sequence has been sent.
        /// </summary>
        public IRelayCommand<object> StartSequenceCommand { get; private set; }
        public IRelayCommand<object> StopSequenceCommand { get; private set; }

        /// <summary>
        /// Cleared at each start and set only by a successful stop. ExecuteResultsRoutine reads it
        /// once per poll pass, so a stop ends polling at the end of the current pass.
        /// </summary>
        private bool TestComplete = false;    /* Indicates if the test is complete or not */
        /// <summary>
        /// Set just before the initialize routine is sent. It is cleared when the sequence
        /// finishes, fails, throws or is stopped successfully. It drives both command predicates,
        /// and its negation is the stop precondition for StartStopTest.
        /// </summary>
        private bool Cancelcmd = false;    /* Indicates if a sequence has been started and can be stopped */
        string classname = "BattBalTgtVolt";

        public BattBalTgtVolt(string featureId, IDataService dataService, IMetadataService metadataService)
       : base(featureId, dataService, metadataService)
        {
            // Each command pairs an action with a predicate over IsTestRunning and Cancelcmd, so
            // the two buttons take their enabled state from those flags.
            StartSequenceCommand = new RelayCommandBase<object>(StartSequenceButtonClick, SequenceStartPreCondition);
            StopSequenceCommand = new RelayCommandBase<object>(StopSequenceButtonClick, SequenceStopPreCondition);
        }

        private bool SequenceStartPreCondition(object e)
        {
            // Example: right after StartStopTest starts the test, IsTestRunning is true and
            // Cancelcmd is false, so start can run and stop cannot.
            return IsTestRunning && !Cancelcmd;
        }
        /// <summary>
        /// The command action must return nothing, so the awaited task is not observed here.
        /// ButtonStartRoutine_Click catches exceptions itself and returns its result only to this
        /// discarded await.
        /// </summary>
        private async void StartSequenceButtonClick(object e)
        {
            await ButtonStartRoutine_Click();
        }

        private bool SequenceStopPreCondition(object e)
        {
            // Mirror of the start predicate. Once a start has set Cancelcmd, this becomes the only
            // enabled sequence button until Cancelcmd is cleared.
            return IsTestRunning && Cancelcmd;
        }
        private async void StopSequenceButtonClick(object e)
        {
            await StopRoutineButtonClicked();
        }
        /// <summary>
        /// Turns the test on or off. A running test with no sequence in progress is turned off. A
        /// stopped test whose start precondition holds is turned on, but only if every label is
        /// filled. Any other state, or an exception, falls through to the Unknown status, and
        /// returnValue is returned as it stands.
        /// </summary>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string methodName = "StartStopTest";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "input", Value = input, Type = "DTSFInput" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName, argList, null, null), LogLevel.INFORMATION);
            }
            DTSFResult returnValue = new DTSFResult() { Success = false };

            try
            {
                // CheckStopPrecondition here returns !Cancelcmd. While a sequence is in progress
                // this branch is skipped, so the call ends at the Unknown status below.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_InProcess);
                    IsTestRunning = false;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                        "Method Ended", classname, methodName, null, new ReturnValue { Type = "DTSFResult", Value = new DTSFResult { Success = true } }), LogLevel.INFORMATION);
                    return new DTSFResult { Success = true };
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    // PopulateLabels succeeds only when all three parameter reads land in their
                    // fields.
                    returnValue = PopulateLabels();
                    if (!returnValue.Success)
                    {
                        UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_InProcess);
                    }
                    else
                    {
                        UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_Initializing);
                    }
                    // If any read failed the test stays off. IsTestRunning stays false, so neither
                    // sequence command can run.
                    IsTestRunning = returnValue.Success;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                        "Method Ended", classname, methodName, null, new ReturnValue { Type = "DTSFResult", Value = returnValue }), LogLevel.INFORMATION);
                    return returnValue;
                }

            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occured", classname, methodName, null, null, ex), LogLevel.ERROR);
            }
            // Reached when neither branch applied or an exception was caught.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                "Method Ended", classname, methodName, null, new ReturnValue { Type = "DTSFResult", Value = returnValue }), LogLevel.INFORMATION);

            return returnValue;
        }

        /// <summary>
        /// Builds the input through the base class, then links the sequence elements to this
        /// class's commands. Only array inputs are scanned. Other input kinds, and elements with
        /// other ids, come back unchanged.
        /// </summary>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            string methodName = "PopulateInput";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                "Method Started", classname, methodName), LogLevel.INFORMATION);

            DTSFInput deSerializedInput = base.PopulateInput(inputMetadata, sectionMetadata);

            if (deSerializedInput is DTSFArrayInput arrayInput)
            {
                foreach (DTSFInput element in arrayInput.Elements)
                {
                    // A null element yields a null id here, which matches no case and is skipped.
                    switch (element?.Id)
                    {
                        case UtilityConstants.DTSFInputId_SeqStart:
                            {
                                element.PerformActionCommand = StartSequenceCommand;
                                break;
                            }
                        case UtilityConstants.DTSFInputId_SeqStop:
                            {
                                element.PerformActionCommand = StopSequenceCommand;
                                break;
                            }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                "Method Ended", classname, methodName, null, new ReturnValue { Type = "DTSFInput", Value = deSerializedInput }), LogLevel.INFORMATION);

            return deSerializedInput;
        }

        /// <summary>
        /// The pattern is attached only after the base registration succeeds and the input has an
        /// argument name, so an input that is not registered never gets it.
        /// </summary>
        protected override bool AddToRegisteredInputs(string id, DTSFInput input)
        {
            string methodName = "AddToRegisteredInputs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "id", Value = id, Type = "String" });
                argList.Add(new Argument { Name = "input", Value = input, Type = "DTSFInput" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName, argList), LogLevel.INFORMATION);
            }
            bool returnValue = base.AddToRegisteredInputs(id, input);

            if (returnValue && input != null && !string.IsNullOrEmpty(input.ArgumentName))
            {
                // The id is upper-cased before the comparison, so the metadata may spell it in any
                // case as long as the constant is upper case.
                if (input.Id.ToUpper() == UtilityConstants.DTSFInputId_TargetVoltage)
                {
                    input.ValidationRegex = strTargetVoltValidationRegex;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                "Method Ended", classname, methodName, null, new ReturnValue { Type = "Bool", Value = returnValue }), LogLevel.INFORMATION);

            return returnValue;
        }

        /// <summary>
        /// Reads the CRS target voltage, the SOC and the manipulated SOC, and writes the display
        /// value of each into its matching field. The reads are independent, so one failure does
        /// not skip the others. A field filled by a successful read keeps its new text even when
        /// the overall result is Success = false.
        /// </summary>
        private DTSFResult PopulateLabels()
        {
            string methodName = "PopulateLabels";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName), LogLevel.INFORMATION);

            bool crsTarget = false, manipulatedTarget = false, soc = false;

            #region Actual RTE Value


            // A read counts only if it returns non-null, reports Success and is a concrete
            // Parameter. In every other case its flag stays false.
            IParameter dataVoltTarget = _dataService.Read(UtilityConstants.Parameter_CRStargetVolt, ReadWriteFlags.Execute, true);

            if (dataVoltTarget != null && dataVoltTarget.ReadStatus.Status == Common.Status.Success)
            {
                if (dataVoltTarget is BaseServices.Models.Parameter targetVoltage)
                {
                    crsTarget = AssignTextValue(targetVoltage, UtilityConstants.DTSFInputId_TargetVoltage);

                }

            }
            #endregion


            #region Target SOC (%)

            IParameter dataVoltSOC = _dataService.Read(UtilityConstants.Parameter_SOC, ReadWriteFlags.Execute, true);

            if (dataVoltSOC != null && dataVoltSOC.ReadStatus.Status == Common.Status.Success)
            {
                if (dataVoltSOC is BaseServices.Models.Parameter actualRTEValue)
                {
                    // The SOC reading goes to the actual-SOC field, the manipulated-SOC reading
                    // to the manipulated-SOC field below.
                    soc = AssignTextValue(actualRTEValue, UtilityConstants.DTSFInputId_ActualSOC);
                }

            }
            #endregion

            #region Manipulated SOC

            IParameter dataVoltManipulateTarget = _dataService.Read(UtilityConstants.Parameter_manipulatedSOC, ReadWriteFlags.Execute, true);

            if (dataVoltManipulateTarget != null && dataVoltManipulateTarget.ReadStatus.Status == Common.Status.Success)
            {
                if (dataVoltManipulateTarget is BaseServices.Models.Parameter actualSOC)
                {
                    manipulatedTarget = AssignTextValue(actualSOC, UtilityConstants.DTSFInputId_ManipulatedSOC);
                }

            }
            #endregion

            // All three flags must be true. For example, two good reads and a failed
            // manipulated-SOC read give Success = false.
            if (crsTarget && soc && manipulatedTarget)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                                "Method Ended", classname, methodName, null,
                                new ReturnValue { Type = "DTSFResult", Value = new DTSFResult { Success = true } }), LogLevel.INFORMATION);
                return new DTSFResult { Success = true };
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                "Method Ended", classname, methodName, null,
                new ReturnValue { Type = "DTSFResult", Value = new DTSFResult { Success = false } }), LogLevel.INFORMATION);
            return new DTSFResult { Success = false };
        }
        /// <summary>
        /// Walks every input section and sets the text of the first element whose id matches. It
        /// returns true straight from inside the loop, so the method-ended log below is written
        /// only when nothing matched.
        /// </summary>
        private bool AssignTextValue(BaseServices.Models.Parameter parameter, string id)
        {
            string methodName = "AssignTextValue";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "parameter", Value = parameter, Type = "BaseServices.Models.Parameter" });
                argList.Add(new Argument { Name = "id", Value = id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName, argList), LogLevel.INFORMATION);
            }
            bool returnValue = false;
            foreach (var section in _feature.Sections)
            {
                if (section.Type == DTSFFeatureSectionType.Input)
                {
                    for (int i = 0; i < ((DTSFInputSection)section).Inputs.Count; i++)
                    {
                        // Each input in an Input section is cast straight to DTSFArrayInput, so
                        // the feature layout must hold only array inputs there; any other kind
                        // throws.
                        foreach (var input in ((DTSFArrayInput)((DTSFInputSection)section).Inputs[i]).Elements)
                        {
                            if (input.Id == id)
                            {
                                input.Text = parameter.DisplayValue;
                                return true;
                            }
                        }
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
                "Method Ended", classname, methodName, null, new ReturnValue { Type = "Bool", Value = returnValue }), LogLevel.INFORMATION);
            return returnValue;
        }


        /// <summary>
        /// Checks the typed target voltage and starts the sequence only when it parses and lies in
        /// range. Invalid text sets two statuses and returns Success = false without calling any
        /// routine. For valid text, the result is whatever the initialize and poll steps produce.
        /// </summary>
        private async Task<DTSFResult> ButtonStartRoutine_Click()
        {
            string methodName = "ButtonStartRoutine_Click";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName), LogLevel.INFORMATION);

            DTSFResult funcret = new DTSFResult();
            funcret.Success = false;
            try
            {
                bool targetVoltageClamped;
                float targetVoltage;


                string rteTarget = ExtractTextFromInput();
                // The target stays below 6.5536 V because the controller takes it as a 16-bit
                // count of 0.0001 V steps. TryParse uses the current culture, so a decimal
                // separator other than '.' makes the text fail here even if it passed the field's
                // pattern.
                targetVoltageClamped = float.TryParse(rteTarget, out targetVoltage) && targetVoltage >= 0f && targetVoltage < 6.5536f;


                // Examples: "2.5000" passes, while "6.5536" and "-0.1000" fail the range check and
                // send no routine.
                if (!targetVoltageClamped)
                {
                    UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_InvalidInput);
                    UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_TestFailed);
                }
                else
                {
                    // Cancelcmd is set before the long await, so the stop command can run while
                    // polling is in progress.
                    Cancelcmd = true;
                    funcret = await StartRoutineButtonClicked(targetVoltage);
                }

            }
            catch (Exception ex)
            {
                // Clearing the flag after an exception lets the start command run again.
                Cancelcmd = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception occured", classname, methodName, null, null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
               "Method Ended", classname, methodName, null, new ReturnValue { Type = "DTSFResult", Value = funcret }), LogLevel.INFORMATION);
            return funcret;
        }
        /// <summary>
        /// Returns the text of the target-voltage field. Unlike AssignTextValue it does not stop at
        /// the first match, so if several elements share the id, the last one scanned wins. With no
        /// match it returns the initial value.
        /// </summary>
        private string ExtractTextFromInput()
        {
            string methodName = "ExtractTextFromInput";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName), LogLevel.INFORMATION);

            string targetVolt = "";
            foreach (var drilldown in _feature.Sections)
            {
                if (drilldown.Type == DTSFFeatureSectionType.Input)
                {
                    for (int i = 0; i < ((DTSFInputSection)drilldown).Inputs.Count; i++)
                    {
                        foreach (var input in ((DTSFArrayInput)((DTSFInputSection)drilldown).Inputs[i]).Elements)
                        {
                            if (input.Id == UtilityConstants.DTSFInputId_TargetVoltage)
                            {
                                targetVolt = input.Text;
                            }
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION,
               "Method Ended", classname, methodName, null, new ReturnValue { Type = "String", Value = targetVolt }), LogLevel.INFORMATION);

            return targetVolt;
        }

        /// <summary>
        /// Clears TestComplete, sends the scaled target to the initialize routine and, on return
        /// code 0, awaits the whole poll. The caller therefore gets the final outcome of the
        /// sequence. A nonzero code clears Cancelcmd and turns the code into a status through
        /// ReportError.
        /// </summary>
        public async Task<DTSFResult> StartRoutineButtonClicked(float checkedEnteredValue)
        {
            string methodName = "StartRoutineButtonClicked";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "checkedEnteredValue", Value = checkedEnteredValue, Type = "Float" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName, argList), LogLevel.INFORMATION);
            }
            UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_Processing);
            TestComplete = false;

            // Scales volts to 0.0001 V steps, and the cast drops any fraction. Example: 2.5 gives
            // 25000, which is 0x61A8.
            uint scaledTargetVoltage = (uint)(checkedEnteredValue * 10000f);


            Dictionary<string, Object> dicParams = new Dictionary<string, Object>();

            // The value is split into a high and a low byte under two parameter names. For 0x61A8
            // these are 0x61 (97) and 0xA8 (168). The masks drop any bits above 16.
            dicParams.Add(UtilityConstants.Parameter_targetVoltageHSorLS, (byte)((scaledTargetVoltage & 0xFF00) >> 8));
            dicParams.Add(UtilityConstants.Parameter_targetVoltage, (byte)(scaledTargetVoltage & 0x00FF));
            RoutineResponse er6 = _dataService.Execute(UtilityConstants.Routine_Initialize, dicParams, false);

            if (er6.ReturnCode == 0)
            {
                TestComplete = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Ended", classname, methodName), LogLevel.INFORMATION);

                // The TestComplete reset here repeats the one above. The poll loop only ends early
                // once a later stop sets it.
                return await ExecuteResultsRoutine();
            }

            Cancelcmd = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error Occurred From Execute or GeneralFault", classname, methodName), LogLevel.ERROR);
            return ReportError(er6.ReturnCode);
        }

        /// <summary>
        /// Polls the result routine and maps how the loop ended to a status. In order of
        /// precedence: recording marker gives TestPassed, completion marker gives NoFileCreated,
        /// fail marker gives a battery voltage fault, a stop returns without changing the status,
        /// and a nonzero code goes to ReportError. Every ending except the error path returns
        /// Success = true.
        /// </summary>
        private async Task<DTSFResult> ExecuteResultsRoutine()
        {
            string methodName = "ExecuteResultsRoutine";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName), LogLevel.INFORMATION);

            int ret;
            bool bRecordingOn;
            bool bRecordingDone;
            bool bVoltageError;

            // Polls the result routine about once a second. The loop stops on a nonzero return
            // code, on the recording, completion or fail marker, or when a stop sets TestComplete.
            do
            {
                // Task.Run moves the blocking Execute call off the awaiting thread for each poll.
                RoutineResponse Result = await Task.Run(() => _dataService.Execute(UtilityConstants.Routine_Result, null));
                ret = Result.ReturnCode;

                // Only the first output argument is compared. A null or empty output list leaves
                // all three markers false, so with return code 0 polling continues.
                bRecordingOn = Result.OutputArg != null && Result.OutputArg.Count > 0 && Result.OutputArg[0].Value.ToString() == UtilityConstants.inRecordingData;
                bRecordingDone = Result.OutputArg != null && Result.OutputArg.Count > 0 && Result.OutputArg[0].Value.ToString() == UtilityConstants.outRecordingComplete;
                bVoltageError = Result.OutputArg != null && Result.OutputArg.Count > 0 && Result.OutputArg[0].Value.ToString() == UtilityConstants.outRecordingFail;

                // Task.Delay is awaited, so the thread that resumes after the await, the UI
                // thread included, is not blocked during the poll interval.
                await Task.Delay(1000);
            }
            while (ret == 0 && bRecordingOn == false && bRecordingDone == false && bVoltageError == false && TestComplete == false);

            // The recording marker is tested first, so it wins over the other outcomes.
            if (bRecordingOn)
            {
                Cancelcmd = false;
                UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_TestPassed);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Ended", classname, methodName, null,
                   new ReturnValue { Type = "Bool", Value = new DTSFResult { Success = true } }), LogLevel.INFORMATION);
                return new DTSFResult { Success = true };
            }
            else if (bRecordingOn == false & bRecordingDone & TestComplete == false)
            {
                Cancelcmd = false;
                UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_NoFileCreated);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Ended", classname, methodName, null,
                   new ReturnValue { Type = "Bool", Value = new DTSFResult { Success = true } }), LogLevel.INFORMATION);
                return new DTSFResult { Success = true };


            }
            else if (bVoltageError)
            {
                Cancelcmd = false;
                UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_BatteryVoltageFaultPleaseInspect);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Ended", classname, methodName, null,
                new ReturnValue { Type = "Bool", Value = new DTSFResult { Success = true } }), LogLevel.INFORMATION);
                return new DTSFResult { Success = true };

            }
            else if (TestComplete == true)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Ended", classname, methodName, null,
            new ReturnValue { Type = "Bool", Value = new DTSFResult { Success = true } }), LogLevel.INFORMATION);
                return new DTSFResult { Success = true };
            }
            else
            {
                // Only a nonzero return code from the result routine reaches this branch.
                Cancelcmd = false;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error Occurred From Execute or GeneralFault", classname, methodName), LogLevel.ERROR);
                return ReportError(ret);
            }
        }

        /// <summary>
        /// Maps a routine return code to a status mnemonic from the TestInfo section's status list,
        /// falling back to Unknown when the section or the key is missing. It always returns
        /// Success = false with the code as text in ErrorDesc. Example: code 5 with no entry keyed
        /// 5 gives status Unknown and ErrorDesc "5".
        /// </summary>
        private DTSFResult ReportError(int errorCode)
        {
            string methodName = "ReportError";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> argList = new List<Argument>();
                argList.Add(new Argument { Name = "errorCode", Value = errorCode, Type = "int" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName, argList), LogLevel.INFORMATION);
            }
            string status = UtilityConstants.OperatinStatusMnemonic_Unknown;
            var sectionInfo = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.TestInfo);
            if (sectionInfo != null)
            {
                var statusByKey = sectionInfo.StatusInfo.Find(e => e.Key == errorCode);
                if (statusByKey != null)
                {
                    status = statusByKey.Mnemonic;
                }
            }
            UpdateTestStatus(status);

            DTSFResult value = new DTSFResult { Success = false, ErrorDesc = errorCode.ToString() };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR,
                "Method Ended", classname, methodName, null, new ReturnValue { Type = "DTSFResult", Value = value }), LogLevel.ERROR);

            return value;

        }
        /// <summary>
        /// Sends the stop routine off the calling thread. On success it sets TestComplete, which
        /// ends any poll loop at its next check, clears Cancelcmd and reports TestPassed. On
        /// failure Cancelcmd is left set, so the stop command can still run for another try.
        /// </summary>
        public async Task<DTSFResult> StopRoutineButtonClicked()
        {
            string methodName = "StopRoutineButtonClicked";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Started", classname, methodName), LogLevel.INFORMATION);
            UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_Processing);

            int ret = await Task.Run(() => _dataService.Execute(UtilityConstants.Routine_Stop).ReturnCode);

            if (ret == 0)
            {
                TestComplete = true;
                Cancelcmd = false;
                UpdateTestStatus(UtilityConstants.OperatinStatusMnemonic_TestPassed);
                DTSFResult state = new DTSFResult() { Success = true };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "Method Ended", classname, methodName, null,
                       new ReturnValue { Type = "DTSFResult", Value = state }), LogLevel.INFORMATION);
                return state;
            }
            else
            {
                // TestComplete stays false, so a poll loop that is running keeps polling after a
                // failed stop.
                TestComplete = false;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error Occurred From Execute or GeneralFault", classname, methodName, null,
                   new ReturnValue { Type = "DTSFResult", Value = new DTSFResult { Success = false, ErrorDesc = ret.ToString() } }), LogLevel.ERROR);
                return ReportError(ret);
            }
        }

        /// <summary>
        /// Used by StartStopTest, so the test cannot be turned off while a sequence is in progress.
        /// </summary>
        protected override bool CheckStopPrecondition()
        {
            return !Cancelcmd;
        }
    }
}
