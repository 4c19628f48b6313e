/*
 * Restores a datalogger as a start/stop test derived from DTSFService, following the same flow as
 * the inverter reset but sending the "wr_Reset_Datalogger" command. StartStopTest toggles the
 * inherited IsTestRunning flag. A running test with a satisfied stop precondition is just marked
 * stopped, while an idle one with a satisfied start precondition runs StartRoutine. StartRoutine
 * reports RESET_DATALOGGER, executes the command and, on a nonzero code, looks up a status
 * mnemonic in the metadata's Common section.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace ELFA3_V3_1Services.Services.Features.DTSF
{
    class RestoreElectricMotorDatalogger : DTSFService
    {
        /// <summary>
        /// Class label for log messages, computed once from reflection in the constructor.
        /// </summary>
        string className;
        const string ClassNameInfo_ForLogPurpose = "ClassNameInfo";
        public RestoreElectricMotorDatalogger(string featureId, IDataService dataService, IMetadataService metadataService) : base (featureId, dataService, metadataService)
        {
            // ReflectedType of the running constructor is this class, giving its namespace and
            // name.
            MethodBase methodBase = MethodBase.GetCurrentMethod();
            className = Conversions.FormatClassNameInfo(methodBase.ReflectedType.Namespace, methodBase.ReflectedType.Name);
        }

        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            // The guard avoids building the argument list when DEBUG output is off.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "input", Value = input, Type = "Input" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, arguments), LogLevel.DEBUG);
            }

            DTSFResult result = new DTSFResult { Success = false };
            try
            {
                // Because stopping is tested before starting, one call never both stops and
                // restarts. Stopping sends no command and returns success.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus("RUNNING");
                    IsTestRunning = false;
                    result = new DTSFResult { Success = true };

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }), LogLevel.DEBUG);
                    return result;
                }

                // After the start attempt, IsTestRunning equals the routine's success, so a failed
                // restore leaves the test idle and retryable.
                if (!IsTestRunning && CheckStartPrecondition())
                {
                    result = StartRoutine();
                    // The status set here overwrites whatever StartRoutine stored: RUNNING after a
                    // failure, IDLE again after success.
                    if (!result.Success)
                        UpdateTestStatus("RUNNING");
                    else 
                        UpdateTestStatus("IDLE");

                    IsTestRunning = result.Success;

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }), LogLevel.DEBUG);
                    return result;
                }
            }
            catch (Exception exc)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, ClassNameInfo_ForLogPurpose, className, methodName, null, null, exc), LogLevel.ERROR);
            }

            // This is the fallback when no branch ran or an exception was logged. The result stays
            // at the initial Success = false unless it had been reassigned before the exception.
            UpdateTestStatus("RUNNING");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }), LogLevel.DEBUG);
            return result;
        }

        public DTSFResult StartRoutine()
        {
            String methodName = "StartRoutine()";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, null, null, null), LogLevel.DEBUG);

            UpdateTestStatus("RESET_DATALOGGER");
            // Only the ReturnCode is used: zero means the restore succeeded.
            int retStatus = _dataService.Execute("wr_Reset_Datalogger", null, false).ReturnCode;

            if (retStatus == 0)
            {
                UpdateTestStatus("IDLE");
                var result = new DTSFResult { Success = true };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }), LogLevel.DEBUG);
                return result;
            } else
            {
                string commonSystemStatusMnemonic = "RUNNING";
                // Example: ReturnCode 3 and a Common section holding a StatusInfo entry with Key 3
                // set that entry's Mnemonic as the status. Otherwise RUNNING is used.
                var commonSectionInfo = _metadata.SectionInfo.Find(o => o.Type == DTSFFeatureSectionType.Common);
                if (commonSectionInfo != null)
                {
                    var commonSystemStatus = commonSectionInfo.StatusInfo.Find(o => o.Key == retStatus);
                    if(commonSystemStatus != null)
                        commonSystemStatusMnemonic = commonSystemStatus.Mnemonic;
                }

                UpdateTestStatus(commonSystemStatusMnemonic);

                // The failing code is returned as text in ErrorDesc, for example "3".
                var result = new DTSFResult { Success = false, ErrorDesc = retStatus.ToString() };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassNameInfo_ForLogPurpose, className, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }), LogLevel.DEBUG);
                return result;
            }
        }
    }
}
