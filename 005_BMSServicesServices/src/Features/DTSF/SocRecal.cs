/*
 * Starts and stops a routine by running data-service commands and reports its progress through the
 * inherited UpdateTestStatus, with the inherited IsTestRunning flag recording whether the routine
 * is running. StartStopTest chooses between stopping and starting from that flag and the base
 * class preconditions. Starting runs StartRoutineButtonClicked, which executes
 * "StartSocRecalibration". A zero return code leads to AllGood, which reads "GetClearStatus" and
 * posts a completion message. Any other code leads to ReportError, which maps the code to a status
 * mnemonic from the feature's action-section metadata. A call that returns through neither branch
 * resets the status to unknown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;

namespace BMSServices.Services.Features.DTSF
{
    internal class SocRecal : BMSDTSFService
    {
        /// <summary>
        /// Passed to every log message as the class label, so it should stay in step with the real
        /// namespace and type name.
        /// </summary>
        private const string ClassName = "BMSServices.Services.Features.DTSF.SocRecal";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SocRecal(string featureId, IDataService dataService, IMetadataService metadataService)
            : base(featureId, dataService, metadataService)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            const string MethodName = "StartStopTest";
            // The argument list is built only when Debug logging is enabled, which avoids wrapping
            // the input on every call.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                var arrg = new List<Argument>
                {
                    new Argument { Name = nameof(input), Value = input, Type = nameof(DTSFInput) },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodEntryString, ClassName, MethodName, arrg, null, null), Applications.Core.LogLevel.Debug);
            }
            // Starts as a failure result. It is returned unchanged when neither branch applies or
            // when an exception is thrown before a branch assigns a new result.
            var result = new DTSFResult { Success = false };
            try
            {
                // Stopping runs no data-service command. It only resets the status and clears the
                // running flag, and it happens only when the routine is running and the stop
                // precondition holds.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus(OperatinStatusMnemonic_Unknown);
                    IsTestRunning = false;
                    result = new DTSFResult { Success = true };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodExitString, ClassName, MethodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), Applications.Core.LogLevel.Debug);
                    return result;
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    // Runs the start command and its follow-up. The status it posts is then
                    // overwritten with a simpler mnemonic, InProgress on success and Unknown on
                    // failure.
                    result = StartRoutineButtonClicked();
                    if (!result.Success)
                    {
                        UpdateTestStatus(OperatinStatusMnemonic_Unknown);
                    }
                    else
                    {
                        UpdateTestStatus(OperatinStatusMnemonic_InProgress);
                    }

                    // The flag mirrors the start result, so a failed start leaves the next call on
                    // the start branch again.
                    IsTestRunning = result.Success;

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodExitString, ClassName, MethodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), Applications.Core.LogLevel.Debug);
                    return result;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, ExceptionString, ClassName, MethodName, null, null, ex), Applications.Core.LogLevel.Error);
            }
            // Reached when both preconditions fail or an exception is caught, so the status always
            // ends as unknown on these paths.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodExitString, ClassName, MethodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), Applications.Core.LogLevel.Debug);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DTSFResult StartRoutineButtonClicked()
        {
            const string MethodName = "StartRoutineButtonClicked";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodEntryString, ClassName, MethodName, null, null, null), Applications.Core.LogLevel.Debug);

            // Posted before the command runs. Every later path replaces it with another status.
            UpdateTestStatus(OperatingStatusMnemonic_RequestHmi);
            var response = _dataService.Execute("StartSocRecalibration", null, false);
            // Only a return code of 0 counts as success. Even then, AllGood can still return
            // failure if "GetClearStatus" yields no output.
            if (response.ReturnCode == 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodExitString, ClassName, MethodName, null, null, null), Applications.Core.LogLevel.Debug);
                return AllGood();
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, "Failed to start routine", ClassName, MethodName, null, null, null), Applications.Core.LogLevel.Error);
                return ReportError(response.ReturnCode);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult AllGood()
        {
            var methodName = "AllGood";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodEntryString, ClassName, methodName, null, null, null), Applications.Core.LogLevel.Debug);

            DTSFResult result = new DTSFResult { Success = false };
            // The result depends only on the response having at least one output argument. The
            // command's own return code is not checked.
            var response = _dataService.Execute("GetClearStatus", null, false);
            if (response.OutputArg != null && response.OutputArg.Count > 0)
            {
                // The first output value is turned into text. For example, a value of 3 produces
                // the translated success text followed by " 3) ".
                var clearStatus = response.OutputArg?[0].Value.ToString();

                // Two updates are posted in order: first the completed mnemonic, then the composed
                // message that carries the clear status.
                UpdateTestStatus(OperatinStatusMnemonic_Completed);
                UpdateTestStatus(Translate("BMS_WYT_UI.Status.Success") + " " + clearStatus + ") ");

                result = new DTSFResult { Success = true };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodExitString, ClassName, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), Applications.Core.LogLevel.Debug);
                return result;
            }
            else
            {
                result = new DTSFResult { Success = false };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodExitString, ClassName, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), Applications.Core.LogLevel.Debug);
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string Translate(string key)
        {
            // A missing translation yields an empty string, so the success message then begins
            // with a space.
            return _metadataService.TranslationMetadata.Get(
                                key,
                                MetadataServices.Metadata.TargetMetadataType.Translations
                            ) ?? "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DTSFResult ReportError(int errorCode)
        {
            var methodName = "The Resistance recalibration procedure failed with error code {0}.";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = "errorCode", Value = errorCode, Type = nameof(Int32) },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodEntryString, ClassName, methodName, args, null, null), Applications.Core.LogLevel.Debug);
            }
            // Fallback mnemonic, used when there is no action section or no status entry whose key
            // matches the code.
            var mnemonic = "IDLE";
            // Takes the first Action-type section, then the first status entry keyed by the error
            // code. For example, code 5 with an entry whose key is 5 posts that entry's mnemonic,
            // while code 7 with no entry posts "IDLE".
            DTSFSectionMetadata actionSection = _metadata.SectionInfo.Find(section => section.Type == DTSFFeatureSectionType.Action);
            if (actionSection != null)
            {
                var statusInfo = actionSection.StatusInfo.Find(status => status.Key == errorCode);
                if (statusInfo != null)
                {
                    mnemonic = statusInfo.Mnemonic;
                }
            }
            UpdateTestStatus(mnemonic);

            // ErrorDesc carries the decimal code as text, for example "5", so callers can tell
            // failures apart.
            var result = new DTSFResult { Success = false, ErrorDesc = errorCode.ToString() };

            // The exit record is always written at Error level, so it appears even when Debug
            // logging is off.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, MethodExitString, ClassName, methodName, null, new ReturnValue { Type = nameof(DTSFResult), Value = result }, null), Applications.Core.LogLevel.Error);
            return result;
        }
    }
}
