/*
 * Toggles a DTSF test for the BMS feature with a single StartStopTest call. A running test is
 * stopped when its stop precondition holds, and an idle test is started when its start
 * precondition holds. Starting calls the overridable PopulateLabel hook, and its result decides
 * both the reported status and whether IsTestRunning becomes true. Any other case, including a
 * thrown exception, records the unknown status and returns a failed result.
 */
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace BMSServices.Services
{
    /// <summary>
    /// Implementation of the BMS DTSF service.
    /// </summary>
    public partial class BMSDTSFService : DTSFService
    {
        /// <summary>
        /// Holds the runtime type name, so log entries from a subclass carry the subclass name.
        /// </summary>
        string _className;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="featureId">The feature identifier.</param>
        /// <param name="dataService">The data service to use.</param>
        /// <param name="metadataService">The metadata service to use.</param>
        public BMSDTSFService(string featureId, IDataService dataService, IMetadataService metadataService) :
            base(featureId, dataService, metadataService)
        {
            _className = GetType().Name;
        }

        /// <summary>
        /// Starts or stops the DTSF Test.
        /// </summary>
        /// <param name="input">Input parameters.</param>
        /// <returns><see cref="DTSFResult.Success"/> is true if there was no error.</returns>
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string methodName = "StartStopTest";

            // The argument list is built only when information-level logging is enabled, which
            // avoids the allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = "input", Value = input, Type = "DTSFInput" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, args), LogLevel.INFORMATION);
            }
            // Starts as a failure and is returned as a failure when neither branch below applies.
            DTSFResult result = new DTSFResult() { Success = false };

            try
            {
                // Because of short-circuiting, the stop precondition is only checked while a test
                // runs. A running test whose stop precondition fails also misses the start branch,
                // which needs the test to be idle, so it falls through to the unknown status.
                if (IsTestRunning && CheckStopPrecondition())
                {
                    UpdateTestStatus("PASS");
                    IsTestRunning = false;

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, null, returnValue: new ReturnValue() { Type = "DTSFResult", Value = new DTSFResult() { Success = true } }), LogLevel.INFORMATION);
                    return new DTSFResult() { Success = true };
                }
                else if (!IsTestRunning && CheckStartPrecondition())
                {
                    result = PopulateLabel();
                    if (!result.Success)
                    {
                        UpdateTestStatus("PASS");
                    }
                    else
                    {
                        UpdateTestStatus("In Progress");
                    }
                    // Only a successful label population marks the test running, so the next call
                    // takes the stop branch.
                    IsTestRunning = result.Success;

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, null, returnValue: new ReturnValue() { Type = "DTSFResult", Value = result }), LogLevel.INFORMATION);
                    return result;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, string.Empty, _className, methodName, null, exception: ex), LogLevel.ERROR);
            }

            UpdateTestStatus(OperatinStatusMnemonic_Unknown);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, null, returnValue: new ReturnValue() { Type = "DTSFResult", Value = result }), LogLevel.INFORMATION);
            return result;
        }

        /// <summary>
        /// This function can be overriden to populate the DTSF label.
        /// </summary>
        protected virtual DTSFResult PopulateLabel()
        {
            // The default hook always succeeds, so a plain start moves the status to In Progress
            // and sets IsTestRunning.
            return new DTSFResult() { Success = true };
        }
    }
}
