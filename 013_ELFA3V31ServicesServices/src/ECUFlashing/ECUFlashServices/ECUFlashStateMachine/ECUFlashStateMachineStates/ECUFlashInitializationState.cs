/*
 * Runs the first step of an ECU flashing sequence: it reports progress, runs the base state's
 * action, then checks that the comm service already has a connection and initializes the data
 * service. ExecuteAction calls the base action on a worker task and then OpenConnection. A false
 * result becomes CommunicationFailure and goes to OnErrorTransitToCompleteState; otherwise
 * Completed is reported at 100 of 100. Both methods log entry and exit at AUTOFLOW level. The
 * state never opens the link itself; it only reads IsConnected.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;

namespace ELFA3_V3_1Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        private readonly ICommService _commService;
        /// <summary>
        /// May be null, in which case no tool details are pushed to the comm service.
        /// </summary>
        private readonly ECUFlashConnectionConfig _connectionConfig;
        private readonly string _className;

        public ECUFlashInitializationState(IDataService dataService, ICommService commService, ECUFlashConnectionConfig ecuFlashConnectionConfig, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
            _connectionConfig = ecuFlashConnectionConfig;
            _className = StringResources.StringTable.jaF3pdf1Vb(2910);
        }

        private bool OpenConnection()
        {
            string methodName = StringResources.StringTable.jaF3pdf1Vb(2968);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.AUTOFLOW))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.AUTOFLOW, StringResources.StringTable.jaF3pdf1Vb(70), _className, methodName, (List<Argument>)null, (ReturnValue)null, (Exception)null), LogLevel.AUTOFLOW);
            }
            bool connectionOpened = false;
          
            // Progress stays at 0 of 100 here and after the try block; only the Executing status
            // is signalled.
            base.TriggerProgressChangedEvent((IFlashingProgressEventArgs)new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 0.0, 100.0));
            try
            {
                // Tool details are set only when a config exists and the comm service is an
                // IUDSCommService; any other comm service skips this step without error.
                if (_connectionConfig != null)
                    (_commService as IUDSCommService)?.SetToolDetails(_connectionConfig.ToolInstance, _connectionConfig.ToolID, _connectionConfig.ToolAppVersion);
                if (_commService.IsConnected)
                {
                    // Initialize runs before the flag is set, so if it throws, the empty catch
                    // leaves the result false.
                    _dataService.Initialize();
                    connectionOpened = true;
                }
                else
                {
                    connectionOpened = false;
                }
            }
            catch
            {
            }
           


            base.TriggerProgressChangedEvent((IFlashingProgressEventArgs)new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 0.0, 100.0));

            // Unlike the entry log, this exit log is written without a CanLogMsg check.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.AUTOFLOW, StringResources.StringTable.jaF3pdf1Vb(90), _className, methodName, (List<Argument>)null, new ReturnValue
            {
                Type = StringResources.StringTable.jaF3pdf1Vb(258),
                Value = (object)connectionOpened
            }, (Exception)null), LogLevel.AUTOFLOW);
            return connectionOpened;
        }

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = StringResources.StringTable.jaF3pdf1Vb(4290);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.AUTOFLOW))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.AUTOFLOW, StringResources.StringTable.jaF3pdf1Vb(70), _className, methodName, (List<Argument>)null, (ReturnValue)null, (Exception)null), LogLevel.AUTOFLOW);
            }
          
            TriggerProgressChangedEvent((IFlashingProgressEventArgs)new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0.0, 100.0));
            // The base action runs on a task and is waited on through Result; its return value is
            // discarded, and the base step finishes before the connection check.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            FlashServiceErrorCodes code = FlashServiceErrorCodes.NoError;
            if (OpenConnection())
            {
                TriggerProgressChangedEvent((IFlashingProgressEventArgs)new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 0.0, 100.0));
            }
            else
            {
                // CommunicationFailure is the only error code this method produces, whether the
                // link was down or initialization threw.
                code = FlashServiceErrorCodes.CommunicationFailure;
            }
            if (code == FlashServiceErrorCodes.NoError)
            {
                TriggerProgressChangedEvent((IFlashingProgressEventArgs)new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 100.0, 100.0));
            }
            else
            {
                OnErrorTransitToCompleteState(code);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.AUTOFLOW, StringResources.StringTable.jaF3pdf1Vb(90), _className, methodName, (List<Argument>)null, new ReturnValue
            {
                Type = StringResources.StringTable.jaF3pdf1Vb(4264),
                Value = (object)_outputActionData
            }, (Exception)null), LogLevel.AUTOFLOW);
            // The field is returned on both the success and the error path; this method never
            // assigns it.
            return _outputActionData;
        }
    }
}
