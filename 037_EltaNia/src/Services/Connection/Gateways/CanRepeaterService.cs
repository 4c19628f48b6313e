/*
 * Wraps a UDS comm service as a vehicle gateway that only counts as open once a CAN repeater is
 * confirmed in pass-through mode, then watches that state on a background thread. OpenGateway
 * opens the connection, EnableCANRepeater moves through the extended and programming diagnostic
 * sessions while reading identifier BD, and StartCANRepeaterCheckThread stores the service and
 * controller and starts CANRepeaterCheckHandler. Close and suspend stop that loop through the
 * shared _threadFinished flag and return the ECU to the extended session. ResumeGatewayInterface
 * and Open reopen over the stored service. Each status change is raised through
 * GatewayConnectionStatusChanged, and the handler added in the constructor copies it into
 * ConnectionStatus.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Common;
using Common.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using Applications.Core;
using EltaNia.Services.Comms;

namespace EltaNia.Services.Connection.Gateways
{
    public class CanRepeaterService : ICommsGatewayService
    {
        protected string _className;

        /// <summary>
        /// Stop flag shared between the calling thread and the monitor thread. CloseGateway and
        /// SuspendGatewayInterface set it, and it is cleared only just before a new monitor thread
        /// starts. Both monitor loops test it once per one-second step, so a stop is noticed within
        /// about a second plus one read.
        /// </summary>
        bool _threadFinished = false;
        /// <summary>
        /// Set only after the repeater check passes. It is kept after close or suspend so Open and
        /// ResumeGatewayInterface can reopen over it. It is cleared when OpenGateway gets null,
        /// when the repeater cannot be enabled, or when the monitor sees the repeater drop. A
        /// failed OpenConnection leaves it unchanged.
        /// </summary>
        private ICommService _commService;
        private Controller _controller;

        /// <summary>
        /// Event payload containing the current connection status for NIU service
        /// </summary>
        public event EventHandler<ECUConnectionStatus> GatewayConnectionStatusChanged = delegate { };
        /// <summary>
        /// Set true only in StartCANRepeaterCheckThread, so it means the repeater check passed and
        /// monitoring has started.
        /// </summary>
        public bool IsOpen { get; private set; }
        public Controller GatewayController => _controller;
        public string GatewaySystemName { get; set; }

        /// <summary>The comm service that talks to the vehicle through this gateway.</summary>
        public ICommService VehicleCommService => _commService;

        /// <summary>The last status this gateway reported.</summary>
        public ECUConnectionStatus ConnectionStatus { get; private set; } = ECUConnectionStatus.Disconnected;

        /// <summary>
        /// Reopens the gateway over the comm service it was opened with; before a first
        /// OpenGateway it holds none, and the open fails.
        /// </summary>
        public async Task<Tuple<bool, CommsErrorCode>> Open(CommType commType, Controller controller, CancellationToken token)
        {
            // Cancellation is checked once, before opening. OpenGateway takes no token, so a
            // running open cannot be cancelled.
            token.ThrowIfCancellationRequested();
            if (_commService == null)
            {
                return Tuple.Create(false, CommsErrorCode.CONNECTFAILED);
            }
            // The stored controller wins over the argument, which is used only when none is
            // stored.
            ICommsResult result = await OpenGateway(_commService, _controller ?? controller);
            // A null result counts as a failure with CONNECTFAILED.
            return Tuple.Create(result?.IsSuccess == true, result?.ErrorCode ?? CommsErrorCode.CONNECTFAILED);
        }

        /// <summary>Marks the gateway connection as complete.</summary>
        public void SetConnectionComplete() => ConnectionStatus = ECUConnectionStatus.Connected;

        public CanRepeaterService()
        {
            _className = nameof(CanRepeaterService);
            // This keeps ConnectionStatus equal to the last status raised, so every status change
            // must go through the event rather than the property.
            GatewayConnectionStatusChanged += (sender, status) => ConnectionStatus = status;
        }

        #region Comms Service OpenGateway() and CloseGateway() methods

        public async Task<ICommsResult> OpenGateway(ICommService commService, Controller controller)
        {
            string methodName = nameof(OpenGateway);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argList = new List<Argument>()
                    {
                        new Argument { Name = "commService", Value = commService, Type = nameof(ICommService)}, 
                        new Argument { Name = "controller", Value = controller, Type = nameof(Controller)}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName, argList));
            }

            // Cleared first so every failure path below leaves the gateway closed; only the
            // success path sets it back to true.
            IsOpen = false;
            
            // A null service also clears the stored pair, so a later Open returns CONNECTFAILED.
            if (commService == null)
            {
                _commService = null;
                _controller = null;
                ICommsResult result1 = new CommsResult(false, CommsErrorCode.E_GENERAL_ERROR_1);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "commService is null", _className, methodName, null, new ReturnValue() { Type = nameof(ICommsResult), Value = result1 }));
                return result1;
            }

            //Open the Can Repeater Gateway Folder
            var commsResult = await Task.Factory.StartNew(() => commService.OpenConnection(controller, false, CancellationToken.None).Result);
            
            // When OpenConnection fails, its result is returned unchanged, no repeater steps run
            // and no status event is raised.
            if (commsResult.IsSuccess)
            {
                if (await EnableCANRepeater(commService))
                {
                    StartCANRepeaterCheckThread(commService, controller);
                }
                else
                {
                    // Closes the connection just opened so a repeater that cannot be enabled does
                    // not leave it held.
                    commService.CloseConnection();
                    _commService = null;
                    _controller = null;
                    var result3 = new CommsResult(false, CommsErrorCode.E_GENERAL_ERROR_1);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Unable to enter CANRepeater in PassThrough Mode", _className, methodName, null, new ReturnValue() { Type = nameof(ICommsResult), Value = result3 }));
                    return result3;
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName, null, new ReturnValue() { Type = nameof(ICommsResult), Value = commsResult }));
            return commsResult;
        }

        public void CloseGateway()
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName));
            }

            // Set before the connection closes so the monitor stops at its next check and does not
            // treat the closed link as the repeater turning off.
            _threadFinished = true;
            if (_commService != null)
            {
                // Moves the ECU from the programming session that EnableCANRepeater entered back
                // to the extended session; the result is not checked.
                _commService.Execute("startDiagnosticSession_extended",new Dictionary<string,ParameterValue>());
                _commService.CloseConnection();
            }
            // Raised even when no service is stored, so listeners always see Closed.
            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Closed);
            IsOpen = false;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName));
        }

        public async Task<ICommsResult> ResumeGatewayInterface()
        {
            string methodName = nameof(ResumeGatewayInterface);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName));
            }

            // With nothing stored, OpenGateway returns an E_GENERAL_ERROR_1 failure. On success
            // OpenGateway has already raised Open, so ResumeGateway follows it and
            // ConnectionStatus ends at ResumeGateway.
            ICommsResult commsResult = await Task.Factory.StartNew(() => OpenGateway(_commService, _controller).Result);
            if(commsResult.IsSuccess)
                GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.ResumeGateway);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName, null, new ReturnValue() { Type = nameof(ICommsResult), Value = commsResult }));
            return commsResult;
        }

        public void SuspendGatewayInterface()
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName));
            }

            // Runs the same stop, session and close steps as CloseGateway but raises
            // SuspendGateway, and keeps the stored service and controller for
            // ResumeGatewayInterface.
            _threadFinished = true;
            if (_commService != null)
            {
                _commService.Execute("startDiagnosticSession_extended", new Dictionary<string, ParameterValue>());
                _commService.CloseConnection();
            }
            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.SuspendGateway);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName));
        }

        #endregion

        #region Can Repeater Methods

        /// <summary>
        /// Thread Spawned when gateway is open 
        /// </summary>
        private void CANRepeaterCheckHandler()
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName));
            }

            // Each pass costs about ten seconds of reads plus a one-second sleep, so the repeater
            // state is judged roughly every eleven seconds.
            while (!_threadFinished)
            {
                bool state = WaitAndGetCANRepeaterState();
                // Checked after the wait because WaitAndGetCANRepeaterState also returns false
                // when stopped; without this, a close would be handled as the repeater turning
                // off.
                if (_threadFinished)
                {
                    break;
                }
                if (!state)
                {
                    // The loop ends here; after HandleCANRepeaterStateOFF the stored service is
                    // null, so monitoring restarts only through a new OpenGateway.
                    HandleCANRepeaterStateOFF();
                    break;
                }
                else
                {
                    Thread.Sleep(1000);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName));
        }

        /// <summary>
        /// To reduce false negative for timing tolerance this method will check the CanRepeater state multiple time within a second
        /// </summary>
        /// <returns></returns>
        private bool WaitAndGetCANRepeaterState()
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName));
            }

            bool state = false;
            // Ten reads, one second apart, and the loop does not stop early on success, so the
            // wait always takes about ten seconds. The state is true if any read equals 1; for
            // example, reads of 0, 0, 1, then 0s give true, and only ten misses in a row give
            // false.
            for (int i = 0; i < 10; i++)
            {
                if (_threadFinished)
                {
                    return false;
                }
                // Reads through the stored field, not a parameter, so this depends on
                // StartCANRepeaterCheckThread having stored the service first.
                ParameterValue value = _commService.Read("Read_Data_By_Local_Identifier_BD", false);
                if (value != null && value.ValueAs<double>() == 1)
                {
                    state = true;
                }
                Thread.Sleep(1000);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = state }));
            return state;
        }

        /// <summary>
        /// To close Port and Notify all ecus are closed
        /// </summary>
        private void HandleCANRepeaterStateOFF()
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName));
            }

            IsOpen = false;
            // Listeners hear Disconnected before the port closes. The service is then cleared, so
            // Open returns CONNECTFAILED until OpenGateway receives a service again. The
            // controller stays stored.
            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Disconnected);
            _commService.CloseConnection();
            _commService = null;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName));
        }

        private async Task<bool> EnableCANRepeater(ICommService commService)
        {
            string methodName = nameof(EnableCANRepeater);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argList = new List<Argument>()
                    {
                        new Argument { Name = "commService", Value = commService, Type = nameof(ICommService)}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName, argList));
            }

            // The comms service must be a ZenvivanUDSCommsService here, because only that type
            // offers GotoExtendedDiagnosticSession. The session is entered before anything else,
            // so the state read and the programming session below both run inside the extended
            // session.
            if (!(commService as ZenvivanUDSCommsService).GotoExtendedDiagnosticSession(2000))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Entering Extended Diagnostic Session Failed", _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = false }));
                return false;
            }

            // A missing reply or a value of 0 means no repeater. Any other value passes this first
            // check, while the later checks need exactly 1.
            ParameterValue passThrough = commService.Read("Read_Data_By_Local_Identifier_BD", false);
            if (passThrough == null || passThrough.ValueAs<double>() == 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Can Repeater Not Present / Could not read PO2N state value", _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = false }));
                return false;
            }

            // The programming session is what lets the repeater switch over; its value is awaited
            // next.
            if (!commService.Execute("startDiagnosticSession_programming", new Dictionary<string, ParameterValue>()).IsSuccesful)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "startDiagnosticSession_programming Command failed", _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = false }));
                return false;
            }

            // A failed check here returns false, so OpenGateway closes the connection and clears
            // the stored pair.
            bool repeaterState = await CheckCANRepeaterState(commService);
            if (!repeaterState)
            {
                // Only this failure path returns to the extended session, because it is the only
                // one after the programming session was entered; the result is ignored.
                commService.Execute("startDiagnosticSession_extended", new Dictionary<string, ParameterValue>());
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "CheckCANRepeaterState returning false", _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = false }));
                return false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = true }));
            return true;
        }

        private async Task<bool> CheckCANRepeaterState(ICommService commService)
        {
            string methodName = nameof(CheckCANRepeaterState);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argList = new List<Argument>()
                    {
                        new Argument { Name = "commService", Value = commService, Type = nameof(ICommService)}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName, argList));
            }

            bool state = false;
            // Up to twenty reads that stop at the first value of exactly 1. For example, if the
            // third read returns 1, there were two delays, about two seconds; with no 1 the wait
            // is about twenty seconds. Task.Delay waits without blocking a thread, unlike the
            // monitor loop's Thread.Sleep.
            for (int i = 0; i < 20; i++)
            {
                ParameterValue value = commService.Read("Read_Data_By_Local_Identifier_BD", false);
                if ((value != null) && (value.ValueAs<double>() == 1))
                {
                    state = true;
                    break;
                }
                await Task.Delay(1000);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName, null, new ReturnValue() { Type = nameof(Boolean), Value = state }));
            return state;
        }

        private void StartCANRepeaterCheckThread(ICommService commService, Controller controller)
        {
            string methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argList = new List<Argument>()
                    {
                        new Argument { Name = "commService", Value = commService, Type = nameof(ICommService)}, 
                        new Argument { Name = "controller", Value = controller, Type = nameof(Controller)}
                    };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.EnteringMethodMsg, _className, methodName, argList));
            }

            IsOpen = true;
            // Raised before the service is stored, so a handler that reads VehicleCommService
            // during Open still sees the previous value.
            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Open);
            _commService = commService;
            _controller = controller;
            // Required because a close or suspend leaves the flag true; without the reset the new
            // thread would exit at once.
            _threadFinished = false;
            Thread repeaterThread = new Thread(CANRepeaterCheckHandler);
            // A background thread does not keep the process alive if the gateway is never closed.
            repeaterThread.IsBackground = true;
            repeaterThread.Start();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, Conversions.ExitingMethodMsg, _className, methodName));
        }

        #endregion
    }
}
