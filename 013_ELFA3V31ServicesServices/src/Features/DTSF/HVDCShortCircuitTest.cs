/*
 * Runs the HVDC short-circuit diagnostic routine as a start/stop toggle driven by IsTestRunning.
 * When the test is running and the stop precondition holds, StartStopTest marks it completed and
 * clears the flag. When it is not running and the start precondition holds, it calls StartRoutine
 * and sets the flag to the routine's success. StartRoutine executes the routine through the data
 * service and turns a nonzero return code into a status mnemonic taken from the feature's STATUS
 * section metadata. If neither branch applies or an exception is caught, the status becomes
 * unknown error and a failure result is returned.
 */
using System;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using Common;
using Applications.Core;
using Common.Models;
using System.Collections.Generic;
using EltaNia.Models.Metadata;
using System.Runtime.CompilerServices;

namespace ELFA3_V3_1Services.Services.Features.DTSF
{
    class HVDCShortCircuitTest : EltaNia.Services.DTSF.DTSFService
    {
        string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HVDCShortCircuitTest(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            _className = "HVDCShortCircuitTest";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string methodName = "StartStopTest";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.HighVerboseDebug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument()
                {
                    Name = "input",
                    Type = "DTSFInput",
                    Value = input
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName, arguments), LogLevel.HighVerboseDebug);
            }

            // This default failure is what is returned when neither branch below is taken.
            DTSFResult returnValue = new DTSFResult() { Success = false };

            try
            {
                // The && means CheckStopPrecondition is evaluated only while a test is running;
                // the start check likewise runs only while none is.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus(StatusInfoMetadata.STATUS_COMPLETED);
                    IsTestRunning = false;
                    // The stop path returns here without writing the end log message.
                    return new DTSFResult() { Success = true };
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    // StartRoutine sets its own status, but the lines below overwrite it, so after
                    // a start the status is IN_PROGRESS on success and COMPLETED on failure.
                    returnValue = StartRoutine();
                    if (!returnValue.Success)
                    {
                        UpdateTestStatus(StatusInfoMetadata.STATUS_COMPLETED);
                    }
                    else
                    {
                        UpdateTestStatus(StatusInfoMetadata.STATUS_IN_PROGRESS);
                    }

                    // A successful start leaves the flag set, so the next call takes the stop
                    // branch.
                    IsTestRunning = returnValue.Success;
                    return returnValue;
                }
            }
            catch (Exception e)
            {
                // The exception is not rethrown; control falls through to the unknown-error status
                // and returns whatever returnValue holds at that point.
                MsgLogger.Instance.Log(e, LogLevel.Error);
            }

            // Also reached without an exception, for example when the test is running but the stop
            // precondition fails.
            UpdateTestStatus(StatusInfoMetadata.STATUS_UNKNOWN_ERROR);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = returnValue }), LogLevel.HighVerboseDebug);
            return returnValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DTSFResult StartRoutine()
        {
            string methodName = "StartRoutine";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.HighVerboseDebug))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName), LogLevel.HighVerboseDebug);
            }

            UpdateTestStatus(StatusInfoMetadata.STATUS_IN_PROGRESS);
            // The routine is executed with no input, and only its return code is used; 0 means
            // success.
            int routineReturnCode = _dataService.Execute(HvdcShortCircuitTestFis.FTIS_HVDCSHORTCIRCUITTEST, null).ReturnCode;
            DTSFResult returnValue;

            if (routineReturnCode == 0)
            {
                UpdateTestStatus(StatusInfoMetadata.STATUS_COMPLETED);
                returnValue = new DTSFResult() { Success = true };
            }
            else
            {
                string status = StatusInfoMetadata.STATUS_UNKNOWN_ERROR;
                // If the metadata has no STATUS section, status stays unknown error.
                DTSFSectionMetadata statusSection = _metadata.SectionInfo.Find(o => o.Type == DTSFFeatureSectionType.STATUS);
                if (statusSection != null)
                {
                    // The return code is matched against the Key values; for example, code 3 with
                    // an entry whose Key is 3 reports that entry's mnemonic, and an unmatched code
                    // keeps unknown error.
                    StatusInfoMetadata statusInfo = statusSection.StatusInfo.Find(o => o.Key == routineReturnCode);
                    if (statusInfo != null)
                    {
                        status = statusInfo.Mnemonic;
                    }
                }

                UpdateTestStatus(status);
                // ErrorDesc carries the numeric code as text, for example "3".
                returnValue = new DTSFResult() { Success = false, ErrorDesc = routineReturnCode.ToString() };
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = returnValue }), LogLevel.HighVerboseDebug);
            return returnValue;
        }
    }
}
