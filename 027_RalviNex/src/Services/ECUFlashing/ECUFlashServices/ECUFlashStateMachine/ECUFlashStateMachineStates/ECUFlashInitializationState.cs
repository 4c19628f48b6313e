/*
 * Runs one step of an ECU flash state machine that checks whether the link and the controller are
 * ready before flashing continues. ExecuteAction raises a STARTED progress event and waits for the
 * base action. It then calls OpenConnection, which passes tool details to a UDS comm service and
 * initializes the data service when the link is up. A read of the
 * BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH identifier, or the boot-state check, decides between a
 * COMPLETED event and an error transition with NO_COMMUNICATION or CONNECTION_FAILED.
 */
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        #region Data Member

        private readonly ICommService _commService;

        private readonly OTISECUFlashConnectionConfig _ecuFlashConnectionConfig;

        /// <summary>
        /// Used as the class part of every entry and exit log message in this state.
        /// </summary>
        private string _className = $"{nameof(ECUFlashInitializationState)}";

        #endregion

        #region Constructor

        /// <summary>
        /// The progress type, description and possible next states go to the base state, and
        /// _description labels every progress event raised here.
        /// </summary>
        public ECUFlashInitializationState(IDataService dataService, ICommService commService, OTISECUFlashConnectionConfig ecuFlashConnectionConfig, ProgressType progressType, string description = "", List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
            _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
        }

        #endregion

        #region Method

        private bool OpenConnection()
        {
            string methodName = $"{nameof(OpenConnection)}";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Entering", _className, methodName), Applications.Core.LogLevel.DEBUG);

            bool isConnected = false;
            // Progress values stay at 0 of 100 throughout this method, so only the status tells
            // observers that work is under way.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.RUNNING, 0.0, 100.0));

            try
            {
                // Only a UDS comm service receives the tool instance, ID and app version, and any
                // other comm service skips this step.
                if (_commService is IUDSCommService udsCommService)
                {
                    udsCommService.SetToolDetails(_ecuFlashConnectionConfig.ToolInstance, _ecuFlashConnectionConfig.ToolID, _ecuFlashConnectionConfig.ToolAppVersion);
                }
                // The data service is initialized only when the link is already connected, because
                // this method never opens the link itself.
                if (_commService.IsConnected)
                {
                    (_dataService as TELMERIODataService).Initialize(null);
                    isConnected = true;
                }
                else
                {
                    isConnected = false;
                }
            }
            catch { }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.RUNNING, 0.0, 100.0));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting", _className, methodName, null, new ReturnValue { Type = "Is Connection Opened", Value = isConnected }), Applications.Core.LogLevel.TRACE);
            return isConnected;
        }

        #endregion

        #region Method Override

        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = $"{nameof(ExecuteAction)}";
            // The argument list is built only when DEBUG logging is on, so nothing is allocated
            // for the log otherwise.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var args = new List<Argument>() { new Argument { Name = "inputActionData", Value = inputActionData, Type = "IActionData" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, "Entering", _className, methodName, args, null), Applications.Core.LogLevel.DEBUG);
            }

            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.STARTED, 0.0, 100.0));

            // The base action runs on a pool thread and must finish before the connection check
            // starts.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            FlashServiceErrorCodes errorCode = FlashServiceErrorCodes.NO_ERROR;
            if (OpenConnection())
            {
                var res = _dataService.Read(DIDDataIdentifiers.GetDescriptionForIdentifier(DIDDataIdentifiers.BOOTMODEETHPIPELINE_INTERFACE_ENABLE_2BAH), ReadWriteFlags.UseParameterValueOverWriteFlags, true);
                // Example: a DONE read with raw value 1 passes the check. A read with value 0
                // passes only if IsControllerInBootState returns true, and otherwise the step ends
                // with CONNECTION_FAILED.
                if ((res.ReadStatus.Status == Common.Status.DONE && res.RawValueAs<int>() == 1) || _dataService.IsControllerInBootState())
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.RUNNING, 0.0, 100.0));
                }
                else
                {
                    errorCode = FlashServiceErrorCodes.CONNECTION_FAILED;
                }
            }
            else
            {
                errorCode = FlashServiceErrorCodes.NO_COMMUNICATION;
            }
            if (errorCode == FlashServiceErrorCodes.NO_ERROR)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.COMPLETED, 100.0, 100.0));
            }
            else
            {
                // On failure no COMPLETED event is raised, and the error code goes to the base
                // transition instead.
                OnErrorTransitToCompleteState(errorCode);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting", _className, methodName, null, new ReturnValue { Type = "IActionData", Value = _outputActionData }), Applications.Core.LogLevel.TRACE);
            return _outputActionData;
        }

        #endregion
    }
}
