/*
 * Runs the initialization step of an ECU flash state machine: it checks that the comm service is
 * connected, initializes the GTIS5 data service, then runs a chain of pre-programming checks.
 * ExecuteAction first runs the base action, then calls OpenConnection, then
 * ArePreProgrammingConditionsMet only if the connection step succeeded. The outcome is reduced to
 * one FlashServiceErrorCodes value. Success raises a Completed progress event; any other code
 * hands off to the error transition. Progress events and log entries surround each step, using the
 * shared description fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using GTIS5Services.Services.Features;

namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    public class ECUFlashInitializationState : ECUFlashBaseState
    {
        /// <summary>
        /// Used as the connection check and, when it also implements IUDSCommService, to receive
        /// the tool details from the config.
        /// </summary>
        readonly ICommService _commService;

        readonly ECUFlashConnectionConfig _ecuFlashConnectionConfig;

        /// <summary>
        /// Fixed in the constructor and used only as the context text of log messages; progress
        /// events use the inherited _description instead.
        /// </summary>
        private string _stateDescription;

        /// <summary>
        /// Message head of this state's log entries.
        /// </summary>
        private const string AppsID = "GTIS5Services";

        public ECUFlashInitializationState(IDataService dataService, ICommService commService, ECUFlashConnectionConfig ecuFlashConnectionConfig, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
            : base(dataService, progressType, description, possibleNextStates)
        {
            _stateDescription = "ECU Flash Initialization";
            this._commService = commService;
            this._ecuFlashConnectionConfig = ecuFlashConnectionConfig;
        }

        /// Description:
        /// Method to open connection / initialize communications.
        /// Parameters:
        /// Exceptions:
        /// Returns: Returns true is connection passed else fail.
        private bool OpenConnection()
        {
            // Reads the current method's name through a stack frame so each log entry names the
            // method that wrote it.
            MethodBase method = new StackFrame().GetMethod();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, AppsID, _stateDescription, method.Name), LogLevel.Debug);

            var connectionResult = false;

            // Trigger progress
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Initializing, 0, 100, null));

            try
            {
                // A comm service that is not IUDSCommService skips setting the tool details, and
                // the connection check still runs.
                var comms = this._commService as IUDSCommService;
                if (comms != null)
                {
                    comms.SetToolDetails(this._ecuFlashConnectionConfig.ToolInstance, this._ecuFlashConnectionConfig.ToolID, this._ecuFlashConnectionConfig.ToolAppVersion);
                }

                // When the service is not connected, connectionResult keeps its initial false, so
                // no data service initialization is attempted.
                if (this._commService.IsConnected)
                {
                    // Initialize is only reached for a GTIS5DataService; any other data service
                    // type makes this step report failure even with a live connection.
                    var gtis5DataService = this._dataService as GTIS5DataService;
                    if (gtis5DataService != null)
                    {
                        ((DataService)gtis5DataService).Initialize(null);
                        connectionResult = true;
                    }
                    else
                    {
                        connectionResult = false;
                    }
                }
            }
            catch
            {
                // ignored
            }

            // Trigger progress
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Initializing, 0, 100, null));

            // The result is wrapped as a ReturnValue so the Info log records the boolean outcome
            // as well as the method name.
            var returnValue = new ReturnValue
                {
                    Type = typeof(bool).ToString(),
                    Value = connectionResult
                };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, AppsID, _stateDescription, method.Name, null, returnValue), LogLevel.Info);
            return connectionResult;
        }

        /// Description:
        /// Method to execute state action.
        /// Parameters: 
        ///   inputActionData
        /// Exceptions:
        /// Returns: Returns output data.
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            MethodBase method = new StackFrame().GetMethod();
            // The argument list is only built when Debug logging is enabled, so the cost is
            // skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, AppsID, _stateDescription, method.Name, new List<Argument> { new Argument { Name = "InputData", Value = inputActionData, Type = typeof(IActionData).ToString() } }), LogLevel.Debug);
            }

            // Trigger progress
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Started, 0, 100, null));

            // The inherited action runs on a task, and that task blocks on its Result; its
            // returned data is not used here.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            FlashServiceErrorCodes errorCode;

            // Each failure path sets FlashingInitFailed, whether the connection failed or the data
            // service is not a GTIS5DataService.
            if (this.OpenConnection())
            {
                var gtis5DataService = this._dataService as GTIS5DataService;
                if (gtis5DataService != null)
                {
                    // Trigger progress
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Initializing, 0, 100, null));

                    errorCode = this.ArePreProgrammingConditionsMet(gtis5DataService)
                        ? FlashServiceErrorCodes.SuccessfullyCompletedFlashing
                        : FlashServiceErrorCodes.PreProgrammingConditionsNotMet;
                }
                else
                {
                    errorCode = FlashServiceErrorCodes.FlashingInitFailed;
                }
            }
            else
            {
                errorCode = FlashServiceErrorCodes.FlashingInitFailed;
            }

            if (errorCode == FlashServiceErrorCodes.SuccessfullyCompletedFlashing)
            {
                // Trigger progress
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Completed, 100, 100, null));
            }
            else
            {
                // Every code other than the success value goes here, so the Completed progress
                // event is raised only on success.
                OnErrorTransitToCompleteState(errorCode);
            }

            var returnValue = new ReturnValue
                {
                    Type = typeof(IActionData).ToString(),
                    Value = _outputActionData
                };
            // The returned object is the inherited _outputActionData field in both branches. This
            // method never assigns it.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, AppsID, _stateDescription, method.Name, null, returnValue), LogLevel.Info);
            return _outputActionData;
        }

        /// Description:
        /// Method to check pre-flash conditions before writing to ECU.
        /// Parameters: 
        ///   gtis5DataService
        /// Exceptions:
        /// Returns: Returns pre-flash condition results.
        private bool ArePreProgrammingConditionsMet(GTIS5DataService gtis5DataService)
        {
            MethodBase method = new StackFrame().GetMethod();

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var inputArguments = new List<Argument> { new Argument { Name = "gtis5DataService", Value = gtis5DataService, Type = typeof(GTIS5DataService).ToString() } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, AppsID, _stateDescription, method.Name, inputArguments), LogLevel.Debug);
            }

            var result = false;
            // The same value is passed to all four calls below. Because && short-circuits, each
            // call runs only if the one before it returned true. For example, a false from
            // GotoExtendedDiagnosticSession means the other three calls never run, and the result
            // stays false.
            const short diagnosticSessionState = 2000;

            // Enter Extended Diagnostics Session.
            if (gtis5DataService.GotoExtendedDiagnosticSession(diagnosticSessionState)            
             && gtis5DataService.ArePreProgrammingConditionsMet(diagnosticSessionState)
             && gtis5DataService.ExecuteCommAction(false, diagnosticSessionState)
             && gtis5DataService.ExecuteAlternateCommAction(false, diagnosticSessionState))
            {
                // Reached only when all four calls return true, in the order written.
                result = true;
            }

            return result;
        }
    }
}
