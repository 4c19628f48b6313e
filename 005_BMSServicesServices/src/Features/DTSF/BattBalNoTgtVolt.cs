/*
 * Runs a battery balancing routine that takes an approximate voltage and a cell index, and reports
 * its progress through the feature's status. StartStopTest opens or closes the test session, and
 * on opening it fills the two entry fields through PopulateLabel. The Start button reads and
 * range-checks both fields; StartRoutineButtonClicked then scales the voltage into two bytes, runs
 * the start routine and hands over to ExecuteResultsRoutine. That method polls a result routine,
 * waiting about a second after each poll, until it sees a fail, a pass, a confirmed stop or an
 * error. The Stop button runs a third routine, and its success sets a flag the polling loop
 * watches. TestRunningFlag is set on an accepted start and cleared when a routine ends, and it
 * decides which button is enabled and whether the session may close.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using static BMSServices.Services.Features.DTSF.PartfeHelper;

namespace BMSServices.Services.Features.DTSF
{
    internal class BattBalNoTgtVolt : BMSDTSFService
    {
        /// <summary>
        /// Set once in the constructor and handed to the matching inputs in AddToRegisteredInputs,
        /// so the two entry fields validate against these patterns.
        /// </summary>
        private readonly string approxRangeRegex;
        private readonly string blockIndexRegex;
        /// <summary>
        /// Set to true only by a successful stop routine and reset at each start, so the polling
        /// loop in ExecuteResultsRoutine can tell that the user ended the run.
        /// </summary>
        private bool TestLogic_CB_Successful = false;
        /// <summary>
        /// True from an accepted start until a routine reports an end, or until a start or stop
        /// fails. The command predicates below and CheckStopPrecondition read it, so while it is
        /// true only Stop can run and the session cannot be closed.
        /// </summary>
        private bool TestRunningFlag = false;
        private string featureName;

        public IRelayCommand<object> StartSequenceCommand { get; private set; }
        public IRelayCommand<object> StopSequenceCommand { get; private set; }


        public BattBalNoTgtVolt(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
            approxRangeRegex = ValidationRegex.TargetBatteryVoltageRegexBattBalNoTgtVolt;
            blockIndexRegex = ValidationRegex.FetTestElementRegexBattBalNoTgtVolt;
            featureName = nameof(BattBalNoTgtVolt);
            // Both commands need the session opened by StartStopTest (IsTestRunning). Inside it,
            // TestRunningFlag makes Start and Stop exclusive: Start is offered while no routine is
            // active and Stop while one is.
            StartSequenceCommand = new RelayCommandBase<object>(async e => await ButtonStartRoutine_Click(), (e) => IsTestRunning && (!TestRunningFlag));
            StopSequenceCommand = new RelayCommandBase<object>(async e => await StopRoutineButtonClicked(), (e) => IsTestRunning && TestRunningFlag);
        }

        /// <summary>
        /// Works as a toggle. An open session with no active routine is closed, and a closed
        /// session whose start precondition holds is opened. Any other case, including a close
        /// requested while a routine is still active, falls to the end, sets the Unknown status and
        /// returns a failed result.
        /// </summary>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argument = new List<Argument>();
                {
                    argument.Add(new Argument()
                    {
                        Name = "StartStopTest.input",
                        Value = input,
                        Type = "DTSFInput"
                    });
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Entering, featureName, functionName, argument), LogLevel.VERBOSE);
            }

            DTSFResult result = new DTSFResult()
            {
                Success = false
            };

            try
            {
                // CheckStopPrecondition is false while TestRunningFlag is set, so an active
                // balancing run keeps the session open.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus(OperatinStatusMnemonic_Stopped);
                    IsTestRunning = false;
                    result = new DTSFResult()
                    {
                        Success = true
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting,
                        featureName, functionName, null, new ReturnValue()
                        {
                            Type = "DTSFResult",
                            Value = result
                        }), LogLevel.VERBOSE);
                    return result;
                }
                if (!IsTestRunning && CheckStartPrecondition())
                {
                    // Opening needs both entry fields to be found and filled. A failure leaves the
                    // session closed with a Stopped status.
                    result = PopulateLabel();
                    if (!result.Success)
                    {
                        UpdateTestStatus(OperatinStatusMnemonic_Stopped);
                    }
                    else
                    {
                        UpdateTestStatus(OperatinStatusMnemonic_Running);
                    }
                    // IsTestRunning follows the label result, so a failed PopulateLabel does not
                    // enable either button.
                    IsTestRunning = result.Success;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting,
                        featureName, functionName, null, new ReturnValue()
                        {
                            Type = "DTSFResult",
                            Value = result
                        }), LogLevel.VERBOSE);
                    return result;
                }
            }

            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Common.Resource.Exception, featureName, functionName, null, null, e), LogLevel.ERROR);
            }

            // Reached when neither branch applies or when an exception was caught, for example
            // when PopulateLabel finds no matching element.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName, functionName, null, new ReturnValue()
            {
                Type = "DTSFResult",
                Value = result
            }), LogLevel.VERBOSE);

            return result;
        }

        /// <summary>
        /// The base builds the input. This override only attaches the Start and Stop commands to
        /// the button elements of an array input; any other input is returned unchanged.
        /// </summary>
        protected override DTSFInput PopulateInput(DTSFInputMetadata inputMetadata, DTSFSectionMetadata sectionMetadata)
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Entering, featureName, functionName));

            DTSFInput input = base.PopulateInput(inputMetadata, sectionMetadata);
            DTSFArrayInput arrayInputButton = input as DTSFArrayInput;

            if (arrayInputButton != null)
            {
                foreach (var childItem in arrayInputButton.Elements)
                {
                    // A null child gives a null Id, which matches no case and is skipped.
                    switch (childItem?.Id)
                    {
                        case InputNames.Button_Start:
                            childItem.PerformActionCommand = StartSequenceCommand;
                            break;

                        case InputNames.Button_Stop:
                            childItem.PerformActionCommand = StopSequenceCommand;
                            break;
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName, functionName,
                null, new ReturnValue
                {
                    Type = "DTSFInput",
                    Value = input
                }));

            return input;
        }

        /// <summary>
        /// Input registration is done by the base. Only when it succeeds and the input has an
        /// argument name does the entry field get the validation pattern for its kind.
        /// </summary>
        protected override bool AddToRegisteredInputs(string id, DTSFInput input)
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>
            {
                new Argument()
                {
                    Name = "id",
                    Value = id,
                    Type = "string"
                },
                new Argument
                {
                    Name = "DTSFInput",
                    Value = input,
                    Type = "DTSFInput"
                }
            };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Entering, featureName, functionName, arguments));
            }

            bool result = base.AddToRegisteredInputs(id, input);

            if (result && input != null && !string.IsNullOrEmpty(input.ArgumentName))
            {
                // The switch compares the upper-cased Id, so a case can match only if its constant
                // is equal to that upper-case form.
                switch (input.Id.ToUpper())
                {
                    case InputNames.ApproximatedValue:
                        input.ValidationRegex = approxRangeRegex;
                        break;

                    case InputNames.CellIndex:
                        input.ValidationRegex = blockIndexRegex;
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName, functionName, null, new ReturnValue
            {
                Type = "bool",
                Value = result
            }));
            return result;
        }

        /// <summary>
        /// Reads the module parameter and, when the read succeeds, writes its display value into
        /// the cell index field and resets the voltage field to "0". Success requires both fields
        /// to be set.
        /// </summary>
        protected override DTSFResult PopulateLabel()
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Entering, featureName, functionName));
            DTSFResult result;

            bool foundNumberLabel = false;
            bool foundBrickLabel = false;

            // A missing parameter, a read status other than OK or a result that is not a Parameter
            // leaves both flags false, so the method reports failure.
            IParameter parameter = _dataService.Read(ModuleCodeOfInterest, ReadWriteFlags.Default);
            if (parameter != null && parameter.ReadStatus.Status == Common.Status.OK)
            {
                Parameter helmakBrickParam = parameter as Parameter;

                if (helmakBrickParam != null)
                {
                    // First throws when no element has this Id. The exception propagates to
                    // StartStopTest, which logs it and sets the Unknown status.
                    var searchResult = _feature.Sections.OfType<DTSFInputSection>()
                        .SelectMany(sec => sec.Inputs)
                        .OfType<DTSFArrayInput>()
                        .SelectMany(arrayInput => arrayInput.Elements)
                        .First(i => i.Id == PartfeHelper.InputNames.CellIndex);

                    if (searchResult != null)
                    {
                        foundNumberLabel = true;
                        searchResult.Text = helmakBrickParam.DisplayValue;
                    }

                    searchResult = _feature.Sections.OfType<DTSFInputSection>()
                        .SelectMany(sec => sec.Inputs)
                        .OfType<DTSFArrayInput>()
                        .SelectMany(arrayInput => arrayInput.Elements)
                        .First(i => i.Id == PartfeHelper.InputNames.ApproximatedValue);

                    if (searchResult != null)
                    {
                        foundBrickLabel = true;
                        // The voltage field starts at "0" for each new session, so a value left
                        // from an earlier session is not reused.
                        searchResult.Text = "0";
                    }
                }
            }

            // Only when both fields were written is the session allowed to open.
            if (foundNumberLabel && foundBrickLabel)
            {
                result = new DTSFResult()
                {
                    Success = true
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName,
                functionName, null, new ReturnValue()
                {
                    Type = "DTSFResult",
                    Value = result
                }));
                return result;
            }

            result = new DTSFResult()
            {
                Success = false
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName, functionName,
                null, new ReturnValue()
                {
                    Type = "DTSFResult",
                    Value = result
                }));
            return result;
        }

        /// <summary>
        /// Handler for the Start command. Bad input changes only the status, while valid input
        /// marks the routine active and runs it. The returned result is the routine's result, or a
        /// failure when the input was rejected or an exception occurred.
        /// </summary>
        private async Task<DTSFResult> ButtonStartRoutine_Click()
        {
            string functionName = "ButtonStartRoutine_Click";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Resource.Entering, featureName, functionName));

            DTSFResult result = new DTSFResult() { Success = false };
            try
            {
                string enteredText = "";
                string indexText = "";
                // When no section is found the strings stay empty, and when an element is missing
                // they become null. TryParse returns false in both cases, so the input counts as
                // bad.
                ExtractTextFromInputs(ref enteredText, ref indexText);

                bool verboseCheck = false;
                byte numBrickIndex = 0;
                // float.TryParse without a culture argument uses the current culture's decimal
                // separator. For example "1.25" with index "7" passes every check, and "6.6" or
                // index "100" is rejected.
                if (float.TryParse(enteredText, out float checkedEnteredValue) &&
                    byte.TryParse(indexText, out numBrickIndex))
                {
                    // The voltage must be from 0 up to, not including, 6.5536 (16 bits of 0.1 mV
                    // steps) and the index between 0 and 99. The byte type already rules out
                    // negative indexes.
                    if (checkedEnteredValue >= 0 && checkedEnteredValue < 6.5536f && numBrickIndex >= 0 && numBrickIndex <= 99)
                    {
                        verboseCheck = true;
                    }
                }

                // Stopped is set before the bad-input status, so after a rejected start the status
                // reads as bad input.
                if (!verboseCheck)
                {
                    UpdateTestStatus(OperatinStatusMnemonic_Stopped);
                    UpdateTestStatus(OperatinStatusMnemonic_xBadInputData);
                }
                else
                {
                    // Set before the routine runs, so the command predicates offer Stop instead of
                    // Start while the balancing routine is active.
                    TestRunningFlag = true;

                    result = await StartRoutineButtonClicked(checkedEnteredValue, numBrickIndex);
                }
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Common.Resource.Exception, featureName, functionName, null, null, e), LogLevel.ERROR);
                // A start that failed ends the run as a rejected start does, so Start is offered again.
                TestRunningFlag = false;
                UpdateTestStatus(OperatinStatusMnemonic_Unknown);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName, functionName, null, new ReturnValue()
            {
                Type = "DTSFResult",
                Value = result
            }));

            return result;
        }

        /// <summary>
        /// Fills the two ref strings with the current text of the voltage and cell index fields.
        /// Their values on entry are logged and kept when the section is not found.
        /// </summary>
        private void ExtractTextFromInputs(ref string textBoxEnteredValue, ref string textBoxCellIndexValue)
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argument = new List<Argument>()
                {
                    new Argument()
                    {
                        Name = "textBoxEnteredValue",
                        Value = textBoxEnteredValue,
                        Type = "string"
                    },
                    new Argument()
                    {
                        Name = "textBoxCellIndexValue",
                        Value = textBoxCellIndexValue,
                        Type = "string"
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Resource.Entering, featureName, functionName, argument));
            }

            // Only the first section of the FetTestElement type is read.
            var featureSection = _feature.Sections.OfType<DTSFFeatureSection>().FirstOrDefault(x => x.Type == DTSFFeatureSectionType.FetTestElement);
            if (featureSection != null)
            {
                // The casts throw InvalidCastException if the section is not an input section or
                // an input is not an array input; the caller catches that and sets the Unknown
                // status.
                var inputs = ((DTSFInputSection)(object)featureSection).Inputs.SelectMany(x => ((DTSFArrayInput)x).Elements);
                textBoxEnteredValue = inputs.FirstOrDefault(x => x.Id == InputNames.ApproximatedValue)?.Text;
                textBoxCellIndexValue = inputs.FirstOrDefault(x => x.Id == InputNames.CellIndex)?.Text;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Resource.Exiting, featureName, functionName));
        }

        /// <summary>
        /// Sends the start routine with the cell index and the voltage as two bytes. On a zero
        /// return code it waits for ExecuteResultsRoutine; on any other code it ends the run and
        /// reports that code.
        /// </summary>
        public async Task<DTSFResult> StartRoutineButtonClicked(float checkedEnteredValue, byte checkedBrickIndex)
        {
            string functionName = "StartRoutineButtonClicked";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argument = new List<Argument>
            {
                new Argument()
                {
                    Name = "checkedEnteredValue",
                    Value = checkedEnteredValue,
                    Type = "float"
                },
                new Argument()
                {
                    Name = "checkedBrickIndex",
                    Value = checkedBrickIndex,
                    Type = "byte"
                }
            };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Entering, featureName, functionName));
            }


            UpdateTestStatus("TEST RUNNING");
            // Cleared so that a stop confirmed in an earlier run cannot end the polling for this
            // run.
            TestLogic_CB_Successful = false;

            // Scales the volts to units of 0.1 mV, and the cast drops any fraction. For example
            // 1.25 gives 12500 (0x30D4), and 1.23456 gives 12345.
            uint scalingFactor = (uint)(checkedEnteredValue * 10000);
            // For 12500 (0x30D4) the low byte is 0xD4 (212) and the high byte is 0x30 (48). The
            // caller's upper bound of 6.5536 matches the 65536 values that these two bytes can
            // carry.
            byte scaledLSB = (byte)((scalingFactor & 0x00FF));
            byte scaledMSB = (byte)((scalingFactor & 0xFF00) >> 8);


            Dictionary<string, object> inputArg = new Dictionary<string, object>
            {
                { PartfeHelper.Routine_TestElementIndex, checkedBrickIndex },
                { PartfeHelper.Routine_Parameter_ApproxVoltageMSB, scaledMSB },
                { PartfeHelper.Routine_Parameter_ApproxVoltageLSB, scaledLSB },
            };

            // Execute is called directly and not through Task.Run, so the caller waits on it until
            // the start routine returns.
            int returnCode = _dataService.Execute(PartfeHelper.Routine_BattBalNoTgtVolt, inputArg).ReturnCode;

            // Zero is treated as an accepted start. Only then does polling begin, and the result
            // of this method is the result of the polling.
            if (0 == returnCode)
            {

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName, functionName));

                DTSFResult resultDTSF = await ExecuteResultsRoutine();

                return resultDTSF;
            }

            // A rejected start ends the run, so the predicates offer Start again.
            TestRunningFlag = false;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Common.Resource.xRoutineRun, featureName, functionName), LogLevel.ERROR);
            return ReportError(returnCode);
        }

        /// <summary>
        /// Loops on the result routine until a final state is seen. Each pass reads the first
        /// output argument as a mnemonic and then waits before checking it, so each result is acted
        /// on about a second after it was read.
        /// </summary>
        private async Task<DTSFResult> ExecuteResultsRoutine()
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Resource.Entering, featureName, functionName));

            while (true)
            {
                // The poll runs on a thread-pool thread through Task.Run, so the blocking Execute
                // call does not hold the awaiting thread.
                RoutineResponse response = await Task.Run(() => _dataService.Execute(PartfeHelper.Routine_GetStsPollRslt_BalNoTgtVolt));
                int returnCode = response.ReturnCode;

                // With no output arguments all three checks are false, so the outcome then depends
                // only on the return code and the stop flag.
                bool FailedCheck = (response.OutputArg != null && response.OutputArg.Count > 0) ? response.OutputArg[0].Value.ToString() == ResultCodeMnemonic.sOpResultFail_General : false;
                bool RunningCheck = (response.OutputArg != null && response.OutputArg.Count > 0) ? response.OutputArg[0].Value.ToString() == ResultCodeMnemonic.sOpResultFail_Running : false;
                bool PassedCheck = (response.OutputArg != null && response.OutputArg.Count > 0) ? response.OutputArg[0].Value.ToString() == ResultCodeMnemonic.sOpResultPass : false;

                // Ten waits of 100 ms add up to about one second between polls. Task.Delay is
                // awaited, so the thread that runs the loop is not blocked.
                for (int i = 0; i < 10; i++)
                {
                    await Task.Delay(100);
                }

                // Polling goes on while the poll succeeds, no final result has arrived and no stop
                // has been confirmed. A running result with a zero code also continues here. For
                // example, code 0 with a running result loops again, and a later pass result
                // reaches the pass branch.
                if ((returnCode == 0) && ((!FailedCheck) && (!PassedCheck) && (!TestLogic_CB_Successful))) continue;
                // A fail reported in the output is checked before the return code. The run ends,
                // and the result is still a success because the routine finished; the fail outcome
                // is carried by the status.
                if (FailedCheck)
                {
                    TestRunningFlag = false;
                    UpdateTestStatus(ResultCodeMnemonic.sOpResultFail_General);
                    DTSFResult result = new DTSFResult()
                    {
                        Success = true
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName,
                         functionName, null, new ReturnValue()
                         {
                             Type = "DTSFResult",
                             Value = result
                         }));
                    return result;
                }
                else if (!FailedCheck && RunningCheck && (!TestLogic_CB_Successful))
                {
                    // Reached only when the return code is not zero but the output still says
                    // running. The status shows running, and TestRunningFlag stays set, so Stop
                    // remains the offered command.
                    UpdateTestStatus(ResultCodeMnemonic.sOpResultFail_Running);
                    DTSFResult result = new DTSFResult()
                    {
                        Success = true
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName,
                        functionName, null, new ReturnValue()
                        {
                            Type = "DTSFResult",
                            Value = result
                        }));
                    return result;
                }
                else if (!FailedCheck && PassedCheck)
                {
                    // A pass ends the run. As with a fail, the outcome is carried by the status
                    // and not by the result.
                    TestRunningFlag = false;
                    UpdateTestStatus(ResultCodeMnemonic.sOpResultPass);
                    DTSFResult result = new DTSFResult()
                    {
                        Success = true
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName,
                        functionName, null, new ReturnValue
                        {
                            Type = "DTSFResult",
                            Value = result
                        }));
                    return result;
                }
                else if (TestLogic_CB_Successful)
                {
                    // A stop was confirmed by StopRoutineButtonClicked, which already cleared the
                    // flag and set the Stopped status, so nothing is changed here.
                    DTSFResult result = new DTSFResult()
                    {
                        Success = true
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName,
                  functionName, null, new ReturnValue()
                  {
                      Type = "DTSFResult",
                      Value = result
                  }));
                    return result;

                }

                // Reached when the poll returned a nonzero code and none of the cases above
                // applies. The run ends and that code is reported.
                TestRunningFlag = false;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Common.Resource.xRoutineRun, featureName, functionName), LogLevel.ERROR);
                return ReportError(returnCode);


            }

        }
        /// <summary>
        /// Maps a routine return code to a status mnemonic through the OperatingStatus section's
        /// metadata and returns a failed result that carries the code as text.
        /// </summary>
        private DTSFResult ReportError(int errorCode)
        {
            var functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argument = new List<Argument>
            {
                new Argument()
                {
                    Name = "errorCode",
                    Value = errorCode,
                    Type = "int"
                }
            };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Resource.Entering, featureName, functionName));

            }

            // This default is used when no OperatingStatus section exists or when no entry has
            // this code as its key. For example, code 5 with an entry keyed 5 uses that entry's
            // mnemonic instead.
            string statusMnemonic = OperatinStatusMnemonic_xRoutineFailed;

            var sectionMetadata = _metadata.SectionInfo.Find(x => x.Type == DTSFFeatureSectionType.OperatingStatus);
            if (sectionMetadata != null)
            {
                var statusMetadata = sectionMetadata.StatusInfo.Find(e => e.Key == errorCode);

                if (statusMetadata != null)
                {
                    statusMnemonic = statusMetadata.Mnemonic;
                }
            }

            UpdateTestStatus(statusMnemonic);
            // ErrorDesc holds the code in decimal, for example "5".
            DTSFResult result = new DTSFResult()
            {
                Success = false,
                ErrorDesc = errorCode.ToString()
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Resource.Exiting, featureName, functionName, null, new ReturnValue
            {
                Type = "DTSFResult",
                Value = result
            }));

            return result;
        }

        /// <summary>
        /// Handler for the Stop command. It runs the pass/fail routine on a thread-pool thread. On
        /// success it sets the stop flag that the polling loop watches and marks the run stopped;
        /// on failure it reports the returned code.
        /// </summary>
        public async Task<DTSFResult> StopRoutineButtonClicked()
        {
            string functionName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Entering, featureName, functionName));

            // The Running status stays shown while the stop routine executes.
            UpdateTestStatus(OperatinStatusMnemonic_Running);

            int returnCode = await Task.Run(() => _dataService.Execute(PartfeHelper.Routine_PassFail_BalNoTgtVolt).ReturnCode);

            if (returnCode == 0)
            {
                // The polling loop ends through its stop branch the next time it checks this flag,
                // so the start's awaited result returns soon after.
                TestLogic_CB_Successful = true;
                TestRunningFlag = false;
                UpdateTestStatus(OperatinStatusMnemonic_Stopped);

                DTSFResult result = new DTSFResult()
                {
                    Success = true
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, Common.Resource.Exiting, featureName,
                    functionName, null, new ReturnValue
                    {
                        Type = "DTSFResult",
                        Value = result
                    }));
                return result;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Common.Resource.xRoutineRun, featureName, functionName), LogLevel.ERROR);
            // A failed stop leaves TestRunningFlag set, so Stop is still offered and the session
            // cannot be closed.
            return ReportError(returnCode);
        }
        /// <summary>
        /// StartStopTest closes the session only when this holds, that is, when no balancing
        /// routine is active.
        /// </summary>
        protected override bool CheckStopPrecondition() => (!TestRunningFlag);
    }
}
