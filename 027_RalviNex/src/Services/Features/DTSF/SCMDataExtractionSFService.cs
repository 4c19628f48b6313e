/*
 * Starts or stops a feature test on request and keeps the test state, monitoring, status text and
 * input controls in step with the outcome. The overridden StartStopTest uses IsTestRunning and the
 * start or stop precondition to choose a branch. It then sends a command named "SesStartMon" plus
 * the metadata operation id, with inputs from OnPrepareInputsForStart or OnPrepareInputsForStop.
 * Only a successful result switches monitoring, status and inputs. Any other path, including an
 * exception, ends in an invalid-state status and a failed result.
 */
#region Using directives

#region Using .NET directives

using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;

#endregion

#region Using C3 directives

using Common.Models;
using Common;
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using Applications.Core;

#endregion

#endregion
namespace RalviNex.Services.Features.DTSF
{
    public class SCMDataExtractionSFService : OTISDTSFService
    {
        /// <summary>
        /// Set once in the constructor and written into every ENTER, EXIT and error log entry.
        /// </summary>
        String _className;
        protected const string OperatinStatusMnemonic_Unknown = "SF_SCMDATAEXTRACTION_INVALIDAPPLICATIONSTATE";
        public const string TestStateToken = "efpa_trigger_type";
        public const int FullExtraction = 1;
        private readonly List<GridItem> _stages;
        public SCMDataExtractionSFService(string featureId, IDataService dataService, IMetadataService metadataService) :
            base(featureId, dataService, metadataService)
        {
            // DeclaringType is the type that declares this constructor, so the name stays
            // SCMDataExtractionSFService even for a derived instance.
            _className = MethodBase.GetCurrentMethod().DeclaringType.Name;
            _stages = new List<GridItem>();
        }

        /// <summary>
        /// Returns the command result when a branch runs; otherwise it returns a new result with
        /// Success false.
        /// </summary>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            // Only the ENTER entry is guarded by the level check; the EXIT entries below are
            // written without it.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                var arguments = new List<Argument>()
                {
                    new Argument() { Name="input", Value=input, Type="DTSFInput" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "ENTER", _className, methodName, arguments, null, null), LogLevel.INFORMATION);
            }

            try
            {
                // Stops only a running test whose stop precondition holds; a running test that
                // fails the check skips both branches.
                if (IsTestRunning == true && CheckStopPrecondition())
                {
                    var output = StartStopTest("SesStartMon" + _metadata.OperationId, OnPrepareInputsForStop());
                    if (output.Success == true)
                    {
                        StopMonitoring();
                        UpdateTestStatus(OperationStatusMnemonic_Stopped);
                        EnableDisableInputs(true);
                    }
                    // A failed stop leaves the test marked running: Success false gives
                    // IsTestRunning true.
                    IsTestRunning = !output.Success;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "EXIT", _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = output }, null), LogLevel.INFORMATION);
                    return output;
                }
                else if (IsTestRunning == false && CheckStartPrecondition())
                {
                    var output = StartStopTest("SesStartMon" + _metadata.OperationId, OnPrepareInputsForStart());
                    if (output.Success == true)
                    {
                        StartMonitoring();
                        UpdateTestStatus(OperationStatusMnemonic_Running);
                        EnableDisableInputs(false);
                    }
                    // The flag follows the result, so a failed start leaves the test marked
                    // stopped.
                    IsTestRunning = output.Success;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "EXIT", _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = output }, null), LogLevel.INFORMATION);
                    return output;

                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Error found ", _className, methodName, null, null, ex), LogLevel.ERROR);
            }

            // Reached when neither branch ran or an exception was caught inside one, so the status
            // shows the invalid-state mnemonic instead of a running or stopped one.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);
            var unknownOutput = new DTSFResult() { Success = false };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "EXIT", _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = unknownOutput }, null), LogLevel.INFORMATION);
            return unknownOutput;
        }

        protected override Dictionary<string, dynamic> OnPrepareInputsForStart()
        {
            var methodName = "OnPrepareInputsForStart";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "ENTER", _className, methodName, null, null, null), LogLevel.INFORMATION);
            }
            // A fresh dictionary per call, so each start request gets its own inputs.
            Dictionary<string, dynamic> dicInputs = new Dictionary<string, dynamic>();

            // The only start input: TestStateToken with the value 1, the same number as
            // FullExtraction.
            dicInputs.Add(TestStateToken, 1);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, "EXIT", _className, methodName, null, new ReturnValue() { Type = "Dictionary", Value = dicInputs }, null), LogLevel.INFORMATION);

            return dicInputs;
        }
    }
}
