/*
 * Starts or stops a diagnostic routine through a data service. A StartStopTest call stops a
 * running test or starts a new one, depending on the IsTestRunning flag inherited from DTSFService
 * and on the base-class stop and start preconditions. Starting goes through StartRoutine, which
 * runs the "DTSF_StartResetInverterDatalogger" command and turns a non-zero return code into a
 * status from the feature's RPT section metadata. StartStopTest then sets the final Running or
 * Stopped status and copies the outcome into IsTestRunning. Stopping changes only the status and
 * the flag, and an exception or unmet precondition leaves the status at
 * OperatinStatusMnemonic_Unknown.
 */
using System;
using System.Collections.Generic;
using EltaNia.Models.Feature.DTSF;
using BaseServices.Services;
using MetadataServices.Metadata;
using Common;
using Common.Models;
using Applications;
using Applications.Core;
using EltaNia.Services.DTSF;
using EltaNia;
using EltaNia.Models.Metadata;

namespace ELFA3Services.Services.Features.DTSF
{
     /// <summary>
     /// Class <c>ResetInverterDatalogger</c> performs the functionality specific to
     /// the Reset Inverter Datalogger DTSF Feature.
     /// </summary>
    internal class ResetInverterDatalogger : DTSFService
    {
        /// <summary>
        /// Unique name for this class, it is used for logging information
        /// </summary>
        private string ClassName;

        /// <summary>
        /// Constructor of the class <c>ResetInverterDatalogger</c> it is in charge
        /// of making instance and init all the needed variables
        /// </summary>
        /// <param name="featureId">Unique identifier fo the feature</param>
        /// <param name="dataService">Reference to the data service instance for this test</param>
        /// <param name="metadataService">Reference to the metadata service instance for this test</param>
        public ResetInverterDatalogger(string featureId, IDataService dataService, IMetadataService metadataService)
           : base(featureId, dataService, metadataService)
        {
            // The name is passed to each log message this class builds, so its entries can be told
            // apart from those of the other DTSF features.
            ClassName = "ResetInverterDatalogger";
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

            // The argument list is built only when debug output is enabled, so nothing is
            // allocated for logging otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "input", Value = input, Type = "DTSFInput" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Constants.METHOD_INFO, ClassName, methodName, arguments));
            }

            // Starts as a failure and is returned unchanged when neither branch below runs, for
            // example when IsTestRunning is true but CheckStopPrecondition returns false.
            DTSFResult result = new DTSFResult() { Success = false };

            try
            {
                //Using the start stop technique
                if (IsTestRunning && CheckStopPrecondition())
                {
                    // Stopping records the Stopped status and clears the flag, and no command is
                    // sent to the data service on this path.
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
                    // This status replaces the one StartRoutine just set, so a failed start ends
                    // as Stopped even when StartRoutine had mapped the return code to a metadata
                    // mnemonic.
                    if (!result.Success)
                    {
                        UpdateTestStatus(Common.Constants.TestStatus.Stopped);
                    }
                    else
                    {
                        UpdateTestStatus(Common.Constants.TestStatus.Running);
                    }
                    // The flag follows the routine's outcome, so the next call takes the stop
                    // branch only after a successful start.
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
                // Exceptions are logged and not rethrown; control falls through to the Unknown
                // status below, and result keeps whatever value was last assigned inside the try
                // block.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, Constants.EXCEPTION_ERROR, ClassName, methodName, null,
                                                                     null, ex));
            }

            // Reached after an exception or when the precondition for the current state is not
            // met.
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

            // ResettingECU is set before the command runs, so the status shows work in progress
            // while Execute is running.
            UpdateTestStatus(Common.Constants.OperatingStatus.ResettingECU);

            // The command is run with no arguments; only the ReturnCode of its result is read, and
            // zero is treated as success.
            int returnCode = _dataService.Execute("DTSF_StartResetInverterDatalogger", null).ReturnCode;

            if (returnCode == 0)
            {
                // When called from StartStopTest, Running is set once more there after this method
                // returns; this method never changes IsTestRunning.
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
                // Fallback status, kept when there is no RPT section or no entry for this code.
                string testStatus = Common.Constants.TestStatus.Stopped;
                // A non-zero code is looked up in the RPT section's StatusInfo list: if that list
                // has an entry with Key 5, a return code of 5 makes that entry's Mnemonic the
                // status, while a code with no entry leaves Stopped.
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

                // The raw code is returned as text, so a code of 5 gives ErrorDesc "5" whether or
                // not a mnemonic was found.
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
