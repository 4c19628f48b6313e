/*
 * Starts or stops a diagnostic routine through a data service, with the same flow as the other
 * DTSF features. Each StartStopTest call checks the IsTestRunning flag from DTSFService together
 * with the base-class start or stop precondition, and then either stops the test or starts the
 * routine. StartRoutine runs the "DTSF_StartRestoreDatalogger" command, treats a zero return code
 * as success and looks up other codes in the feature's RPT section metadata to choose a status.
 * StartStopTest then sets the final Running or Stopped status and copies the outcome into
 * IsTestRunning. Stopping sends no command, and an exception or unmet precondition leaves the
 * status at OperatinStatusMnemonic_Unknown.
 */
using System;
using System.Collections.Generic;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using Common;
using Common.Models;
using Applications;
using Applications.Core;
using EltaNia;
using EltaNia.Models.Metadata;

namespace ELFA3Services.Services.Features.DTSF
{
    /// <summary>
    /// Class <c>RestoreElectricMotorDatalogger</c> performs the functionality specific to
    /// the Restore Electric Motor Datalogger DTSF Feature.
    /// </summary>
    internal class RestoreElectricMotorDatalogger : DTSFService
    {      
        /// <summary>
        /// Unique name for this class, it is used for logging information
        /// </summary>
        private string ClassName;
    
        /// <summary>
        /// Constructor of the class <c>RestoreElectricMotorDatalogger</c> it is in charge
        /// of making instance and init all the needed variables
        /// </summary>
        /// <param name="featureId">Unique identifier fo the feature</param>
        /// <param name="dataService">Reference to the data service instance for this test</param>
        /// <param name="metadataService">Reference to the metadata service instance for this test</param>
        public RestoreElectricMotorDatalogger(string featureId, IDataService dataService, IMetadataService metadataService)
           : base(featureId, dataService, metadataService)
        {
            // Passed to each log message built here, so this feature's entries can be identified.
            ClassName = "RestoreElectricMotorDatalogger";
        }     
      
        /// <summary>
        /// Method <c>StartStopTest</c> start the Routine or stop the current one.
        /// </summary>
        /// <param name="input">Input values needed to start the feature(Routine of stop it)</param>
        /// <returns>DTSFResult</returns>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            //Name of the method use for logging
            string methodName = "StartStopTest";

            // The input is wrapped for logging only when debug output is enabled, so no list is
            // created otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "input", Value = input, Type = "DTSFInput" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_INFO, ClassName, methodName, arguments));
            }

            // Default failed result, returned as is when neither branch runs, for example when
            // IsTestRunning is false but CheckStartPrecondition returns false.
            DTSFResult result = new DTSFResult() { Success = false };

            try
            {
                //Using the start stop technique
                if (IsTestRunning && CheckStopPrecondition())
                {
                    // The stop path records the Stopped status and clears the flag without calling
                    // the data service.
                    UpdateTestStatus(Common.Constants.TestStatus.Stopped);
                    IsTestRunning = false;

                    result = new DTSFResult() { Success = true };

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.RESULT_RETURN, ClassName, methodName, null,
                                                                        new ReturnValue()
                                                                        {
                                                                            Type = "DTSFResult",
                                                                            Value = result
                                                                        }));

                    return result;
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    //Check Precondition
                    result = StartRoutine();
                    // This overwrites the status StartRoutine set, so a failed start ends as
                    // Stopped even when a metadata mnemonic had been chosen for the return code.
                    if (!result.Success)
                    {
                        UpdateTestStatus(Common.Constants.TestStatus.Stopped);
                    }
                    else
                    {
                        UpdateTestStatus(Common.Constants.TestStatus.Running);
                    }
                    // The flag is set only on success, so a failed start leaves the next call on
                    // the start branch.
                    IsTestRunning = result.Success;

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.RESULT_RETURN, ClassName, methodName, null,
                                                                        new ReturnValue()
                                                                        {
                                                                            Type = "DTSFResult",
                                                                            Value = result
                                                                        }));

                    return result;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed; execution continues to the Unknown status
                // below, and result holds the last value assigned in the try block.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.EXCEPTION_ERROR, ClassName, methodName, null,
                                                                     null, ex));
            }

            // Reached after an exception or when the precondition for the current state fails.
            UpdateTestStatus(OperatinStatusMnemonic_Unknown);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.RESULT_RETURN, ClassName, methodName, null,
                                                                        new ReturnValue()
                                                                        {
                                                                            Type = "DTSFResult",
                                                                            Value = result
                                                                        }));

            return result;
        }
      
        /// <summary>
        /// Method <c>StartRoutine</c> perform Routine start
        /// </summary>
        /// <returns>DTSFResult</returns>
        public DTSFResult StartRoutine()
        {
            //Name of the method use for logging
            string methodName = "StartRoutine";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_INFO, ClassName, methodName));
            }

            // ResettingECU marks the routine as in progress before the command runs.
            UpdateTestStatus(Common.Constants.OperatingStatus.ResettingECU);

            // The command takes no arguments, and only the ReturnCode of its result is read.
            int returnCode = _dataService.Execute("DTSF_StartRestoreDatalogger", null).ReturnCode;

            if (returnCode == 0)
            {
                // StartStopTest sets Running again after this returns; IsTestRunning is changed
                // only there, not in this method.
                UpdateTestStatus(Common.Constants.TestStatus.Running);

                DTSFResult result = new DTSFResult() { Success = true };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.RESULT_RETURN, ClassName, methodName, null,
                                                                                    new ReturnValue()
                                                                                    {
                                                                                        Type = "DTSFResult",
                                                                                        Value = result
                                                                                    }));
                return result;
            }
            else
            {
                // Used when the RPT section or a matching status entry is missing.
                string testStatus = Common.Constants.TestStatus.Stopped;
                // Non-zero codes are mapped through the RPT section's StatusInfo list: if that
                // list holds an entry with Key 3, a return code of 3 sets that entry's Mnemonic as
                // the status, and an unmatched code keeps Stopped.
                DTSFSectionMetadata sectionMetadata = _metadata.SectionInfo.Find(e => e.Type == DTSFFeatureSectionType.RPT);
                if (sectionMetadata != null)
                {
                    StatusInfoMetadata statusInfo = sectionMetadata.StatusInfo.Find(e => e.Key == returnCode);
                    if (statusInfo != null)
                    {
                        testStatus = statusInfo.Mnemonic;
                    }
                }
                UpdateTestStatus(testStatus);

                // The numeric code is returned as text, so a code of 3 gives ErrorDesc "3" whether
                // or not a mnemonic matched.
                DTSFResult result = new DTSFResult() { Success = false, ErrorDesc = returnCode.ToString() };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.RESULT_RETURN, ClassName, methodName, null,
                                                                                    new ReturnValue()
                                                                                    {
                                                                                        Type = "DTSFResult",
                                                                                        Value = result
                                                                                    }));
                return result;
            }

        }
    }
}
