/*
 * Manages a gateway connection that opens a comm service, puts the device into an extended
 * diagnostic session, switches on a CAN repeater and then watches it from a background thread.
 * OpenGateway opens the connection and builds the data service. It then runs EnableCANRepeater,
 * which confirms the repeater through CheckCANRepeaterState. On success,
 * StartCANRepeaterCheckThread stores the comm service and controller and launches
 * CANRepeaterCheckHandler. That thread polls a capture value in cycles, and when a whole cycle
 * never reads 1, HandleCANRepeaterStateOFF tears the connection down and raises Aborted.
 * CloseGateway and SuspendGatewayInterface stop the thread through the shared _isGatewayShutdown
 * flag, while ResumeGatewayInterface and Open reopen over the stored comm service.
 */
using EltaNia.Services.Comms;
using EltaNia.Services.Connection.Gateways;
using Applications.Core;
using BaseServices;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalviNex.Services.Connection.Gateways
{
    /// <summary>
    /// Holds one comm service at a time and one monitoring thread, which reads and writes the same
    /// fields as the calling threads.
    /// </summary>
    public class CanRepeaterService : IOTISCommsGatewayService
    {
        #region Fields

        /// <summary>
        /// Class name written into every log message; the constructor sets it from a shared
        /// constant.
        /// </summary>
        protected string _className;

        /// <summary>
        /// Stop flag read by the monitoring loop and the per-cycle sampling loop. CloseGateway and
        /// SuspendGatewayInterface set it, and only StartCANRepeaterCheckThread clears it, just
        /// before launching a new thread.
        /// </summary>
        private bool _isGatewayShutdown;

        #endregion

        #region Properties

        /// <summary>
        /// Set only on a successful open. It is nulled when OpenGateway gets a null service, when
        /// it cannot enable the repeater, or when the repeater is found off. It is kept through
        /// CloseGateway and SuspendGatewayInterface.
        /// </summary>
        public ICommService CommService { get; private set; }

        public string GatewaySystemName { get; set; }

        #endregion

        #region Methods

        public async Task<ICommsResult> OpenGateway(ICommService commService, Controller controller)
        {
            string MethodName = nameof(OpenGateway);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentValues = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(commService), Value = commService, Type = nameof(ICommService)
                    },

                    new Argument
                    {
                        Name = nameof(controller), Value = controller, Type = nameof(Controller)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, argumentValues), LogLevel.DEBUG);
            }

            // Failure result returned by the early exits; the normal path returns the comm
            // service's own open result instead.
            ICommsResult handleConnectionResult = new CommsResult(false, CommsErrorCode.ComTCPConnectionOpenFail, uint.MaxValue);

            // The gateway counts as closed until StartCANRepeaterCheckThread marks it open, so
            // every failure below leaves IsOpen false.
            this.IsOpen = false;

            // A null service clears the stored service and controller, so a later Resume or Open
            // also fails until a service is passed in again.
            if (commService == null)
            {
                this.CommService = null;
                this.GatewayController = null;

                handleConnectionResult = new CommsResult(false, CommsErrorCode.ComTCPConnectionOpenFail, uint.MaxValue);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, clsVariables.cnDEVELOPMENT_INFO + " - Could not enable the CAN repeater.", _className, MethodName, null, new ReturnValue { Type = nameof(ICommsResult), Value = handleConnectionResult }), LogLevel.ERROR);

                return handleConnectionResult;
            }

            // OpenConnection is waited on with .Result inside a pool task, so the blocking wait
            // happens off the caller's thread. If the open fails, its result is returned as is and
            // the stored service is left untouched.
            ICommsResult canRepeaterResult = await Task.Factory.StartNew(() => { return commService.OpenConnection(controller, false, CancellationToken.None).Result; });
            if (canRepeaterResult.IsSuccess)
            {
                // The data service is built as soon as the connection opens, before the repeater
                // is enabled, using the unit group and working directory from the current app
                // settings.
                this.DataService = new TELMERIODataService(commService, commService.MetadataService, BaseServices.AppSettingsHandler.Instance.CurrentSettings.UnitGroup, new EltaNia.Services.AcceleraSystemMetadataService(BaseServices.AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.WorkingDir, commService.MetadataService));
                this.DataService?.Initialize();
                // Enable the CAN Repeater
                bool enableCanRepeater = await this.EnableCANRepeater(commService);
                // EnableCANRepeater can take over twenty seconds here, because
                // CheckCANRepeaterState polls once a second for up to twenty reads.
                if (enableCanRepeater)
                {
                    // Only this path sets IsOpen, stores the service and controller and starts
                    // monitoring; the method then returns the successful open result.
                    this.StartCANRepeaterCheckThread(commService, controller);
                }
                else
                {
                    // The connection opened above is closed again before failure is reported.
                    commService.CloseConnection();

                    this.CommService = null;
                    this.GatewayController = null;

                    handleConnectionResult = new CommsResult(false, CommsErrorCode.ComTCPConnectionOpenFail, uint.MaxValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, clsVariables.cnDEVELOPMENT_INFO + " - Could not enable the CAN repeater.", _className, MethodName, null, new ReturnValue { Type = nameof(ICommsResult), Value = handleConnectionResult }), LogLevel.ERROR);

                    return handleConnectionResult;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = nameof(ICommsResult), Value = canRepeaterResult }), LogLevel.DEBUG);
            return canRepeaterResult;
        }

        /// <summary>
        /// Starts with an empty delegate so it is never null; the constructor adds a handler that
        /// copies each status into ConnectionStatus.
        /// </summary>
        public event EventHandler<ECUConnectionStatus> GatewayConnectionStatusChanged = delegate { };

        /// <summary>
        /// True from a successful OpenGateway until CloseGateway runs or the repeater is found off;
        /// SuspendGatewayInterface leaves it unchanged.
        /// </summary>
        public bool IsOpen { get; private set; }

        public void CloseGateway()
        {
            string MethodName = nameof(CloseGateway);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
            }

            // Setting the flag first lets the monitoring thread leave its loop without treating
            // the closed connection as the repeater switching off.
            _isGatewayShutdown = true;

            if (this.CommService != null)
            {
                // Communication is disabled on the device before the connection is closed; the
                // empty dictionary passes the command no parameters.
                this.CommService.Execute(CommandNames.DisableCommunication.GetCommandName(), new Dictionary<string, ParameterValue>());
                this.CommService.CloseConnection();
            }

            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Disconnected);
            this.IsOpen = false;

            // Unlike the repeater-off handling, closing also drops the data service reference, so
            // the next OpenGateway builds a new one.
            this.DataService?.Teardown();
            this.DataService = null;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
        }

        public async Task<ICommsResult> ResumeGatewayInterface()
        {
            string MethodName = nameof(ResumeGatewayInterface);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
            }

            // Reopens over the service and controller kept by the last successful open. After the
            // repeater was found off, CommService is null and OpenGateway returns its open-fail
            // result.
            ICommsResult canResumeResult = await Task.Factory.StartNew(() => { return this.OpenGateway(this.CommService, this.GatewayController).Result; });

            // Connected is raised only here, after OpenGateway has raised Connecting. A plain
            // OpenGateway or Open leaves the status at Connecting unless SetConnectionComplete is
            // called.
            if (canResumeResult.IsSuccess)
                GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Connected);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = nameof(ICommsResult), Value = canResumeResult }), LogLevel.DEBUG);
            return canResumeResult;
        }

        public void SuspendGatewayInterface()
        {
            string MethodName = nameof(SuspendGatewayInterface);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
            }

            // [2021/Apr/22] Notify the CAN reapeater detection thread to exit
            _isGatewayShutdown = true;

            // Same shutdown as CloseGateway, but the comm service, controller, data service and
            // IsOpen stay as they are, so ResumeGatewayInterface can reopen with them.
            if (this.CommService != null)
            {
                this.CommService.Execute(CommandNames.DisableCommunication.GetCommandName(), new Dictionary<string, ParameterValue>());
                this.CommService.CloseConnection();
            }

            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Suspended);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Check Handler implementation to check whether the CAN Repeater is still connected or not.
        /// </summary>
        private void CANRepeaterCheckHandler()
        {
            string MethodName = nameof(CANRepeaterCheckHandler);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
            }

            // Connected
            while (true)
            {
                // [2021/Apr/22] Notify the exit event from the caller to exit the wait loop
                if (_isGatewayShutdown)
                    break;

                // Blocks for about ten seconds of sampling, so one full cycle with the sleep below
                // lasts about eleven seconds.
                bool isCanRepeaterState = this.WaitAndGetCANRepeaterState();

                // WaitAndGetCANRepeaterState returns false on shutdown, so without this check a
                // normal close or suspend would be handled as the repeater switching off.
                if (_isGatewayShutdown)
                    break;

                if (!isCanRepeaterState)
                {
                    // The thread ends after handling the off state; monitoring restarts only
                    // through a new successful OpenGateway.
                    this.HandleCANRepeaterStateOFF();

                    break;
                }

                Thread.Sleep(1000);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Check sample added to check the value for 10 seconds. There is a duration interval of 1 second per cycle.
        /// </summary>
        /// <returns></returns>
        private bool WaitAndGetCANRepeaterState()
        {
            string MethodName = nameof(WaitAndGetCANRepeaterState);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
            }

            // A single reading of exactly 1.0 among the ten samples makes the cycle true. For
            // example, reads of 0, null, 1, 0 and so on give true, while ten reads of 0 or null
            // give false.
            bool retVal = false;

            // The loop does not stop at the first match, so a cycle always takes about ten seconds
            // unless shutdown is flagged.
            for (int i = 0; i < 10; i++)
            {
                // [2021/Apr/22] Notify the exit event from the caller to exit the wait loop
                if (_isGatewayShutdown)
                    return false;

                // Reads the stored CommService, which StartCANRepeaterCheckThread set before
                // starting this thread.
                ParameterValue Value = ((ICommService)CommService).Read(clsVariables.cnCaptureValTCR, false);
                if (Value != null)
                {
                    if (Value.ValueAs<double>() == 1.0)
                        retVal = true;
                }

                Thread.Sleep(1000);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = retVal }), LogLevel.DEBUG);
            return retVal;
        }

        /// <summary>
        /// Handle CAN Repeater OFF state.
        /// </summary>
        private void HandleCANRepeaterStateOFF()
        {
            string MethodName = nameof(HandleCANRepeaterStateOFF);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
            }

            // Runs on the monitoring thread; IsOpen drops before listeners hear Aborted.
            IsOpen = false;

            // The data service is torn down but its reference is kept, unlike CloseGateway, which
            // also nulls it.
            this.DataService?.Teardown();

            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Aborted);

            // Close Connection
            CommService.CloseConnection();
            // Clearing the service makes Open and ResumeGatewayInterface fail until OpenGateway
            // gets a service again; GatewayController is kept.
            CommService = null;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Enable the can repeater capture mode
        /// </summary>
        /// <param name="commService"></param>
        /// <returns></returns>
        private async Task<bool> EnableCANRepeater(ICommService commService)
        {
            string MethodName = nameof(EnableCANRepeater);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentValues = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(commService), Value = commService, Type = nameof(ICommService)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, argumentValues), LogLevel.DEBUG);
            }

            // 1. Enable Extended Diagnostic Session. --> GotoExtendedDiagnosticSession(Mode:2000)
            bool isAForm5000Device = (commService as AcceleraUDSCommsService).GotoExtendedDiagnosticSession((short)2000);
            // The as-cast requires commService to be the UDS comms service type; any other type
            // yields null and the call throws instead of returning false.
            if (!isAForm5000Device)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = false }), LogLevel.ERROR);
                return false;
            }

            //profibus/can repeater enabled
            ParameterValue Value = commService.Read(clsVariables.cnReadValTCR, false);
            // The repeater enable value must be non-zero; a missing value counts the same as zero.
            if (Value == null || Value.ValueAs<double>() == 0)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = false }), LogLevel.ERROR);
                return false;
            }

            // 2. SetCANRepeater: Normal Mode --> Set_CAN_Repeater(CAN repeater state : Normal Mode).
            if (!commService.Execute(CommandNames.SetCANRepeater.GetCommandName(), new Dictionary<string, ParameterValue>()).IsSuccesful)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = false }), LogLevel.ERROR);
                return false;
            }

            // After the set command succeeds, the capture value must reach 1 within the polling
            // window. If it never does, communication is disabled again before failing, and
            // OpenGateway then closes the connection.
            if (!await this.CheckCANRepeaterState(commService))
            {
                commService.Execute(CommandNames.DisableCommunication.GetCommandName(), new Dictionary<string, ParameterValue>());

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = false }), LogLevel.ERROR);
                return false;
            }

            // Enable the CAN repeater successful
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = true }), LogLevel.DEBUG);
            return true;
        }

        /// <summary>
        /// Check whether the CAN Repeater is still connected or not by checking its state.
        /// </summary>
        /// <param name="commService"></param>
        /// <returns></returns>
        private async Task<bool> CheckCANRepeaterState(ICommService commService)
        {
            string MethodName = nameof(CheckCANRepeaterState);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentValues = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(commService), Value = commService, Type = nameof(ICommService)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, argumentValues), LogLevel.DEBUG);
            }

            // Returns at the first reading of exactly 1. For example, a 1 on the third read
            // returns true after about two seconds, while twenty misses return false after about
            // twenty seconds.
            bool hasDetectedOne = false;
            // check 20 times i.e each time 1 sec. waited .
            for (int index = 0; index < 20; index++)
            {
                ParameterValue Value = commService.Read(clsVariables.cnCaptureValTCR, false);
                if ((Value != null) && (Value.ValueAs<double>() == 1))
                {
                    hasDetectedOne = true;
                    break;
                }
                // Task.Delay waits without holding a thread, and this loop does not check the
                // shutdown flag.
                await Task.Delay(1000);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, null, new ReturnValue { Type = "Boolean", Value = hasDetectedOne }), LogLevel.DEBUG);
            return hasDetectedOne;
        }

        /// <summary>
        /// Start the CAN Repeater State check handling thread.
        /// </summary>
        /// <param name="commService"></param>
        /// <param name="controller"></param>
        private void StartCANRepeaterCheckThread(ICommService commService, Controller controller)
        {
            string MethodName = nameof(StartCANRepeaterCheckThread);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> argumentValues = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(commService), Value = commService, Type = nameof(ICommService)
                    },

                    new Argument
                    {
                        Name = nameof(controller), Value = controller, Type = nameof(Controller)
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName, argumentValues), LogLevel.DEBUG);
            }

            // Handle the gateway connection by event
            IsOpen = true;
            // Connecting is raised before the service and controller are stored, so a handler
            // reading CommService during this event still sees the previous value.
            GatewayConnectionStatusChanged?.Invoke(this, ECUConnectionStatus.Connecting);

            CommService = commService;
            this.GatewayController = controller;

            // The flag must be cleared before the thread starts; otherwise, after an earlier close
            // or suspend, the new thread would exit at once.
            _isGatewayShutdown = false;

            // The loop blocks with Thread.Sleep, so it runs on its own thread, and as a background
            // thread it does not keep the process alive.
            Thread _pcanRepeaterThreadTask = new Thread(CANRepeaterCheckHandler);
            _pcanRepeaterThreadTask.IsBackground = true;
            _pcanRepeaterThreadTask.Start();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, clsVariables.cnDEVELOPMENT_INFO, _className, MethodName), LogLevel.DEBUG);
        }

        #endregion

        #region Dependency Properties

        /// <inheritdoc/>
        public BaseServices.Services.IDataService DataService { get; private set; }

        /// <summary>
        /// Gets the Gateway Controller Object
        /// </summary>
        public Controller GatewayController { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Instantiates the service that represents the generic Diagnostic Communications based gateway type which is the CAN based CAN repeater gateway .
        /// </summary>
        /// <summary>The comm service that talks to the vehicle through this gateway.</summary>
        public ICommService VehicleCommService => CommService;

        /// <summary>The last status this gateway reported.</summary>
        public ECUConnectionStatus ConnectionStatus { get; private set; } = ECUConnectionStatus.Disconnected;

        /// <summary>
        /// Reopens the gateway over the comm service it was opened with; before a first
        /// OpenGateway it holds none, and the open fails.
        /// </summary>
        public async Task<Tuple<bool, CommsErrorCode>> Open(CommType commType, Controller controller, CancellationToken token)
        {
            // Cancellation is checked only once here; the token is not passed on, so an open
            // already under way runs to its end.
            token.ThrowIfCancellationRequested();
            if (CommService == null)
            {
                return Tuple.Create(false, CommsErrorCode.CONNECTFAILED);
            }
            // The stored controller takes precedence; the argument is used only when none is kept.
            ICommsResult result = await OpenGateway(CommService, GatewayController ?? controller);
            // A null result maps to false with CONNECTFAILED; otherwise the success flag and error
            // code come from the open result.
            return Tuple.Create(result?.IsSuccess == true, result?.ErrorCode ?? CommsErrorCode.CONNECTFAILED);
        }

        /// <summary>Marks the gateway connection as complete.</summary>
        public void SetConnectionComplete() => ConnectionStatus = ECUConnectionStatus.Connected;

        public CanRepeaterService()
        {
            _className = clsVariables.cnTELMERIOCommsGatewayService;
            // Added after the field's empty delegate, this handler keeps ConnectionStatus equal to
            // the last status raised; SetConnectionComplete changes the status without raising the
            // event.
            GatewayConnectionStatusChanged += (sender, status) => ConnectionStatus = status;
        }

        #endregion
    }
}
