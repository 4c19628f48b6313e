/*
 * Connects a Raptor reflash library to a raw CAN comm service, passing CAN traffic in both
 * directions. Start initializes the data service and subscribes to received CAN messages, which
 * are forwarded into the library. Reflash hooks the library's events, starts a background thread
 * on first use that keeps calling the comm service's receive method, and runs the library's
 * reflash on a worker task. Frames the library emits are copied and handed to the comm service,
 * while its progress events are logged, remembered and raised again. Stop pauses the receive
 * thread, can show a key-cycle prompt, and then tears down the connection, so the expected order
 * is Start, Reflash, Stop.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using Common;
using SelviTia.Interfaces;
using CyvoDex.Services.Comms;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices
{
    public class RaptorReflashService : IRaptorReflashService
    {
        /// <summary>
        /// The constructor assigns an empty delegate, so the failure path in Reflash can raise this
        /// event directly without a null check.
        /// </summary>
        public event EventHandler<ReflashEventArgs> ProgressChanged;
        private bool _isFlashPackageCorrupt;
        /// <summary>
        /// Holds the most recent progress event from the library and is cleared at the start of
        /// each Reflash, so a failure reports the percent reached in that run.
        /// </summary>
        private ReflashEventArgs _lastReportedProgress;
        private readonly MSCMRawCANCommService _commService;
        private readonly Controller _controller;
        protected IDataService _dataService;
        private readonly RaptorInterfaceLibrary.RIL RaptorInterface;
        /// <summary>
        /// Created on the first Reflash and reused by later calls.
        /// </summary>
        private Thread _raptorThread;
        private bool _runThread;
        /// <summary>
        /// Gates the receive loop: Reflash sets it, Stop resets it, and the finalizer sets it so
        /// the loop can wake and exit.
        /// </summary>
        private readonly ManualResetEvent _runThreadRST;

        public RaptorReflashService(Controller controller, IDataService dataService, MSCMRawCANCommService commService, string workingDirPath)
        {
            ProgressChanged = delegate { };
            _runThread = true;
            _runThreadRST = new ManualResetEvent(false);
            RaptorInterface = new RaptorInterfaceLibrary.RIL(workingDirPath, false);
            _commService = commService;
            _controller = controller;
            _dataService = dataService;
        }

        #region Interface implementations

        /// <summary>
        /// Reflashes the device with the package contents at the specified file path
        /// </summary>
        /// <param name="rpgFlashFilePath">Flash file path (with .rpg extension)</param>
        public async Task<bool> Reflash(string rpgFlashFilePath)
        {
            // Resets the per-run state so a progress value or corrupt flag from an earlier run
            // does not carry into this one.
            _lastReportedProgress = null;
            IsFlashPackageCorrupt = false;
            if (RaptorInterface != null)
            {
                // Removing the handlers before adding them means repeated Reflash calls keep
                // exactly one subscription per event, rather than doubling the logging and CAN
                // forwarding.
                RaptorInterface.NewProtocolMessage -= RaptorInterface_NewProtocolMessage;
                RaptorInterface.ReflashMessage -= RaptorInterface_ReflashMessage;
                RaptorInterface.UserMessage -= RaptorInterface_UserMessage;

                RaptorInterface.NewProtocolMessage += RaptorInterface_NewProtocolMessage;
                RaptorInterface.ReflashMessage += RaptorInterface_ReflashMessage;
                RaptorInterface.UserMessage += RaptorInterface_UserMessage;

                if (_raptorThread == null)
                {
                    _raptorThread = new Thread(RiplBackgroundThread);
                    _raptorThread.IsBackground = true;
                    _raptorThread.Start();
                }
                // Releases the receive loop so ECU responses reach the library while the reflash
                // runs.
                _runThreadRST.Set();

                var result = false;
                try
                {
                    // The result becomes true only if the library's Reflash returns normally; an
                    // exception it throws surfaces at the await and lands in the catch.
                    await Task.Run(() =>
                    {
                        RaptorInterface.Reflash(rpgFlashFilePath);
                        result = true;
                    });
                }
                catch(Exception ex)
                {
                    result = false;

                    // For example, if the last progress event reported 40, the Failed event
                    // carries 40; if no event arrived, it carries 0.
                    int lastProgress = _lastReportedProgress != null
                        ? _lastReportedProgress.ProgressPercent
                        : 0;

                    // Any exception from the library marks the package as corrupt, whatever its
                    // cause.
                    _isFlashPackageCorrupt = true;

                    ProgressChanged(this, new ReflashEventArgs(ReflashState.Failed, lastProgress, ex));
                }

                return result;
            }

            return false;
            
        }

        public bool IsFlashPackageCorrupt
        {
            get
            {
                return _isFlashPackageCorrupt;
            }
            private set
            {
                _isFlashPackageCorrupt = value;
            }
        }

        void RaptorInterface_UserMessage(object sender, MessageEventArgs e)
        {
            MsgLogger.Instance.LogMeassage(String.Format("Raptor message: {0} Severity: {1}", e.Message, e.MessageSeverity), LogLevel.Information);
        }

        /// <summary>
        /// Starts reflashing by connecting the adapter
        /// </summary>
        public async Task<bool> Start()
        {
            try
            {
                await Task.Run(() =>
                {
                    _dataService.Initialize(null);
                    _commService.MessageReceived -= _commService_MessageReceived;
                    _commService.MessageReceived += _commService_MessageReceived;
                });
                return true;
            }
            catch(Exception ex)
            {
                MsgLogger.Instance.LogMeassage("Opening the CAN connect failed: " + ex.Message, LogLevel.Information);
            }

            return false;
        }

        /// <summary>
        /// Stop reflash
        /// </summary>
        public async Task<FlashServiceErrorCodes> Stop(FlashServiceErrorCodes errorCode)
        {
            FlashServiceErrorCodes result = FlashServiceErrorCodes.NoError;
            try
            {
                // Reset happens first, so the receive thread blocks after its current pass before
                // the connection is torn down.
                _runThreadRST.Reset();
                if (_commService != null)
                {
                    // The key-cycle prompt appears only for a successful flash. When the caller
                    // passes an error code, the result stays NoError unless the teardown throws.
                    if (errorCode == FlashServiceErrorCodes.NoError)
                    {
                        var timeParams = await Task<bool>.Factory.StartNew(() =>
                        {
                            // The blocking wait on Result runs inside the started task, off the
                            // caller's thread. If the data service is not a DataService, the cast
                            // yields null and the exception ends up as DeviceReconnectionFailure.
                            return KeyCycleService.Instance.ShowKeyCycle((_dataService as DataService).CommService, 30u, _dataService.GetKeyCycleTimeParameterDIDs()).Result;
                        });
                        // Teardown still runs after this code is set.
                        if (!timeParams)
                        {
                            result = FlashServiceErrorCodes.TimeParametersNotSet;
                        }
                    }
                    // Unsubscribing first stops forwarding into the library before the data
                    // service and connection go away.
                    _commService.MessageReceived -= _commService_MessageReceived;
                    _dataService.Teardown();
                    _commService.CloseConnection();
                }
                else
                {
                    result = FlashServiceErrorCodes.DeviceReconnectionFailure;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.LogMeassage("Failed to shut down the CAN connection: " + ex.Message, LogLevel.Information);
                result = FlashServiceErrorCodes.DeviceReconnectionFailure;
            }
            return result;
        }

        #endregion



        void RaptorInterface_ReflashMessage(object sender, ReflashEventArgs e)
        {
            MsgLogger.Instance.LogMeassage(String.Format("State: {0}   Message: {1}  Percent {2}  Severity {3}",
                e.State, e.Message, e.ProgressPercent, e.MessageSeverity), LogLevel.Information);

            // The event is stored before it is raised again, so a later failure in Reflash can
            // report this percent.
            _lastReportedProgress = e;
            ProgressChanged?.Invoke(sender, e);
        }

        void RaptorInterface_NewProtocolMessage(object sender, ProtocolMessageEventArgs e)
        {
            // Frames the library sends while the comm service is disconnected are dropped.
            if (_commService.IsConnected)
            {
                // The buffer is sized from MessageLength, so only that many bytes of e.Data are
                // copied; the frame keeps the library's extended flag (a 29-bit id has no bit 31).
                var message = new CANMessageEx(e.ID, new byte[(int)e.MessageLength], e.Extended);
                for (int i =0; i < message.Data.Length; i++)
                {
                    message.Data[i] = e.Data[i];
                }
                // The comm service takes the id as an int and the extended flag as a byte, 1 or 0.
                _commService.Read((int) message.Id, message.IsExtendedMessage ? (byte)1 : (byte)0, message.Data);
            }
        }

        private void RiplBackgroundThread()
        {
            while (_runThread)
            {
                // The loop waits without a timeout while the event is reset. Once the event is
                // set, it keeps calling RxMessage on each pass for as long as the controller
                // reports Connected.
                _runThreadRST.WaitOne(System.Threading.Timeout.Infinite);
                if (_controller.ConnectionStatus == ECUConnectionStatus.Connected)
                {
                    _commService.RxMessage();
                }
            }
        }

        /// <summary>
        /// Forwards the message from the comm service to the RaptorInterfaceLibrary
        /// </summary>
        void _commService_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // Passes the frame's id, extended flag, data and data length to the library.
            if (RaptorInterface != null)
                RaptorInterface.AcceptProtocolMessage(e.Message.Id, e.Message.IsExtendedMessage, e.Message.Data, (byte)e.Message.Data.Length);
        }

        ~RaptorReflashService()
        {
            // Setting the event after clearing the flag wakes a thread blocked in WaitOne, so it
            // finishes its current pass and leaves the loop.
            _runThread = false;
            _runThreadRST.Set();
        }
    }
}
