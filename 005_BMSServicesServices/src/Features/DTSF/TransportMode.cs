/*
 * Runs the two button actions of a DTSF test feature through the data service and reports progress
 * as a sequence of test-status updates. PerformAction dispatches on the action string to the start
 * or results handler, and each handler sets the status to InProgress before executing its routine.
 * A zero return code counts as success: the start path marks Completed, while the results path
 * hands the whole response to AllGood, which also reports the first output value. A non-zero code
 * goes to ReportError, which maps it to a status mnemonic from the Routine section metadata or
 * falls back to TestFailed. CanPerformAction enables both buttons only while IsTestRunning is true
 * and defers every other input to the base class.
 */
namespace BMSServices.Services.Features.DTSF
{
    using EltaNia.Models.Feature.DTSF;
    using EltaNia.Models.Metadata;
    using EltaNia.Services.DTSF;
    using Applications.Core;
    using BaseServices.Services;
    using CommServices.Services.Comms;
    using Common;
    using Common.Models;
    using MetadataServices.Metadata;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    internal class TransportMode : BMSDTSFService
    {
        /// <summary>
        /// Set once in the constructor and used as the class label in every log message this class
        /// writes.
        /// </summary>
        private string classTag;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public TransportMode(string featureId, IDataService dataService, IMetadataService metadataService)
                    : base(featureId, dataService, metadataService)
        {
            // GetType returns the runtime type, so a subclass would log under its own name rather
            // than TransportMode.
            this.classTag = base.GetType().Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DTSFResult PerformAction(DTSFInput input)
        {
            string methodTag = $"PerformAction";

            // The argument list is only built when debug logging is enabled, so the cost is
            // skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
                {
                    { new Argument { Name = "input", Value = input, Type = nameof(DTSFInput) } }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", classTag, methodTag, args, null, null), LogLevel.DEBUG);
            }
            // Matching is exact and case-sensitive; a null or unrecognised action falls to the
            // default branch, which returns failure without calling the data service or changing
            // the status.
            switch (input.Action)
            {
                case "StartButton":
                    // The exit message is written before the handler runs, so it appears in the
                    // log ahead of the handler's own entry message.
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", classTag, methodTag, null, null, null), LogLevel.DEBUG);
                    return StartRoutineButtonClicked();

                case "ResultsButton":
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", classTag, methodTag, null, null, null), LogLevel.DEBUG);
                    return ResultsRoutineButtonClicked();

                default:
                    DTSFResult result = new DTSFResult { Success = false };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", classTag, methodTag, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.DEBUG);
                    return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DTSFResult StartRoutineButtonClicked()
        {
            string methodTag = $"StartRoutineButtonClicked";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", classTag, methodTag, null, null, null), LogLevel.DEBUG);
            // InProgress is set before the routine runs, and it stays in place until a later
            // update overwrites it.
            UpdateTestStatus("InProgress");

            // Only the return code is read here; any output the routine produces is not used on
            // the start path.
            int returnCode = _dataService.Execute("StartRoutine", null, false).ReturnCode;

            // Zero is the only success value; any other code, negative ones included, goes through
            // ReportError.
            if (returnCode == 0)
            {
                UpdateTestStatus("Completed");

                DTSFResult result = new DTSFResult
                {
                    Success = true
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", classTag, methodTag, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.DEBUG);
                return result;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error", classTag, methodTag, null, null, null), LogLevel.ERROR);
                return ReportError(returnCode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DTSFResult ResultsRoutineButtonClicked()
        {
            string methodTag = $"ResultsRoutineButtonClicked";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", classTag, methodTag, null, null, null), LogLevel.DEBUG);
            UpdateTestStatus("InProgress");

            // The whole response is kept because AllGood needs its OutputArg list, not just the
            // code.
            RoutineResponse routineResponse = _dataService.Execute("ResultsRoutine", null, false);

            int returnCode = routineResponse.ReturnCode;

            // A zero code is not enough for success; AllGood still returns failure if the response
            // carries no output.
            if (returnCode == 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", classTag, methodTag, null, null, null), LogLevel.ERROR);
                return AllGood(routineResponse);
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error", classTag, methodTag, null, null, null), LogLevel.ERROR);
                return ReportError(returnCode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult AllGood(RoutineResponse routineResponse)
        {
            string methodTag = $"AllGood";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "routineResponse", Value = routineResponse, Type = routineResponse.GetType().ToString() }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", classTag, methodTag, args, null, null), LogLevel.DEBUG);
            }

            // With a null or empty OutputArg the result is a failure and no status update is made,
            // so the status stays InProgress.
            if (routineResponse.OutputArg != null && routineResponse.OutputArg.Count > 0)
            {
                // Only the first output argument is reported; any further entries are ignored.
                string outputValueString = routineResponse.OutputArg?[0].Value.ToString();
                // The three updates are sent in order, so an output value of 12 produces the
                // statuses Completed, Result and 12 one after another.
                UpdateTestStatus("Completed");
                UpdateTestStatus("Result");
                UpdateTestStatus(outputValueString);

                DTSFResult result = new DTSFResult();
                result.Success = true;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", classTag, methodTag, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.DEBUG);
                return result;
            }
            else
            {
                DTSFResult result = new DTSFResult();
                result.Success = false;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", classTag, methodTag, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.DEBUG);
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult ReportError(int errorCode)
        {

            string methodTag = $"ReportError";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>()
                {
                    { new Argument { Name = "errorCode", Value = errorCode, Type = errorCode.GetType().ToString() } }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", classTag, methodTag, args, null, null), LogLevel.DEBUG);
            }

            // This default stays in place when there is no Routine section or when the section has
            // no entry for the code.
            string testStatus = "TestFailed";
            // Find returns the first Routine section, so only that section's status table is
            // consulted.
            DTSFSectionMetadata metadata = _metadata.SectionInfo.Find(s => s.Type == DTSFFeatureSectionType.Routine);

            if (metadata != null)
            {
                // For example, errorCode 3 with a StatusInfo entry keyed 3 reports that entry's
                // Mnemonic, while a code with no matching entry reports TestFailed.
                StatusInfoMetadata statusInfoMetadata = metadata.StatusInfo.Find(s => s.Key == errorCode);
                if (statusInfoMetadata != null)
                {
                    testStatus = statusInfoMetadata.Mnemonic;
                }
            }

            base.UpdateTestStatus(testStatus);

            // ErrorDesc carries the numeric code as text, such as "3", not the mnemonic that was
            // written to the status.
            DTSFResult result = new DTSFResult { Success = false, ErrorDesc = errorCode.ToString() };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", classTag, methodTag, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), LogLevel.ERROR);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool CanPerformAction(object input)
        {
            // Anything that is not a DTSFInput, including null, skips the button checks and goes
            // to the base class.
            if (input is DTSFInput FeatureInput)
            {
                switch (FeatureInput.Action)
                {
                    case "StartButton":
                        // You can't start the test twice, but we need this to get repeated clicks on the StartButton
                        // which keeps the StartButton enabled
                        return IsTestRunning;

                    case "ResultsButton":
                        // You can't try for the results if the startButton hasn't been clicked.
                        return IsTestRunning;

                    default:
                        // Actions other than the two buttons use the base class rules unchanged.
                        return base.CanPerformAction(input);
                }
            }
            else
            {
                return base.CanPerformAction(input);
            }
        }
    }
}
