/*
 * Gives one CANOpen node its own message handling and parameter access on top of a shared comm
 * service. Incoming messages arrive in OnMessageReceived, which updates the node's device state
 * from heartbeats and hands PDO and SDO traffic to whichever transport is currently primary.
 * Reads, writes, firmware reflash and custom requests queue an SDORequest on that transport, block
 * on its ResetEvent, then judge the outcome from its Rsponse. The primary transport starts as the
 * node-ID transport and is swapped for a bootloader transport when a BMC or PMU node reports
 * bootloader mode, so every later call follows the swap. Diagnostic session requests raised by the
 * node are started on a background task, guarded by a flag that EnterDiagnosticSession clears when
 * it finishes.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CommServices.Services;
using CommServices.Services.VCIs;
using BraviMex.Models;
using Common.Models;
using CommServices.Services.Comms;
using CommServices.Helper;
using MetadataServices.Models;
using System.Threading;
using System.Runtime.CompilerServices;

namespace BraviMex.Services.Comms
{
    /// <summary>
    /// The node handed to the base constructor is a BP74ECANOpenNode with the same ID; handlers
    /// cast Node or the event sender to that type and do nothing when the cast fails.
    /// </summary>
    internal class BP74ECANOpenNodeService : BP74ENodeService, IBP74ECANOpenNodeService
    {
        /// <summary>
        /// The node ID
        /// </summary>
        public byte NodeId { get; private set; }

        /// <summary>
        /// Helper for building parameter values
        /// </summary>
        readonly ParameterValueHelper _parameterValueHelper;

        /// <summary>
        /// The stadnard canopen transport
        /// </summary>
        readonly CANOpenTransport _standardTransport;

        /// <summary>
        /// The primary canopen transport
        /// </summary>
        CANOpenTransport _primaryTransport;

        /// <summary>
        /// The bootloader transport
        /// </summary>
        CANOpenTransport _bootloaderTransport;

        /// <summary>
        /// Set while a diagnostic session request is in progress
        /// </summary>
        bool _requestingDiagnosticSession;

        /// <summary>
        /// TPDO
        /// </summary>
        public event EventHandler<CANOpenMessage> PDOMessageReceived = delegate { };

        /// <summary>
        /// commService is cast with "as", so a service that does not implement
        /// IBP74ECANOpenCommService gives the standard transport a null comm service rather than
        /// throwing here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BP74ECANOpenNodeService(byte nodeId, IBP74ECommService commService) : base(nodeId, commService, new BP74ECANOpenNode { Id = nodeId })
        {
            NodeId = nodeId;
            _parameterValueHelper = new ParameterValueHelper();
            // Both references start on the same transport: _primaryTransport carries all traffic
            // and may later point at the bootloader transport, while _standardTransport stays
            // fixed so the swap can be undone.
            _standardTransport = new CANOpenTransport(nodeId, commService as IBP74ECANOpenCommService);
            _primaryTransport = _standardTransport;
            // Subscribing to the node's own events means mode changes and session requests on the
            // node act on this service without any outside call.
            Node.ExecutionModeChanged += _commService_MCUExecutionModeChanged;
            Node.DiagnosticSessionRequested += Node_BP74EDiagnosticSessionRequested;
        }

        /// <summary>
        /// private
        /// Handle state machine transitions
        /// </summary>
        /// <param name="sender">Can be the BaseCommService</param>
        /// <param name="mode">NodeExecutionMode</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _commService_MCUExecutionModeChanged(object sender, NodeExecutionMode mode)
        {
            // Only a BP74ECANOpenNode sender is handled; any other sender leaves the primary
            // transport unchanged.
            BP74ECANOpenNode bp74eNode = sender as BP74ECANOpenNode;
            if(bp74eNode != null)
            {
                // Nodes of any other MCU type never switch transport, whatever mode they report.
                if(MCUType.BMC == bp74eNode.MCUType || MCUType.PMU == bp74eNode.MCUType)
                {
                    switch (mode)
                    {
                        case NodeExecutionMode.Bootloader:
                            {
                                //we need to switch everything to the bootloader transport e.g. heartbeats and canopen traffic
                                if(_bootloaderTransport == null)
                                {
                                    // Created once and reused on later bootloader entries; a BMC
                                    // node uses ID 0x6F and a PMU node uses 0x6E, instead of
                                    // NodeId.
                                    _bootloaderTransport = new CANOpenTransport((byte)(MCUType.BMC == bp74eNode.MCUType ? 0x6F : 0x6E), _commService as IBP74ECANOpenCommService);
                                }
                                _primaryTransport = _bootloaderTransport;
                                break;
                            }
                        // Any mode other than Bootloader restores the standard transport, so
                        // leaving bootloader mode undoes the switch.
                        default:
                            _primaryTransport = _standardTransport;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// private
        /// Handle diagnostic sessions requested
        /// </summary>
        /// <param name="sender">Node</param>
        /// <param name="e">BP74EDiagnosticSessionRequestedEventArgs</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Node_BP74EDiagnosticSessionRequested(object sender, BP74EDiagnosticSessionRequestedEventArgs e)
        {
            //WHen we ge ta diagnostic session request from and from on the BP74E ASYNC appriach
            //initiate the session from here
            if(!_requestingDiagnosticSession)
            {
                // Set before the task starts so requests arriving meanwhile are ignored;
                // EnterDiagnosticSession clears it when it returns.
                _requestingDiagnosticSession = true;
                // Running on a task keeps the node's event from blocking through the wait of up to
                // 5000 ms inside EnterDiagnosticSession; the returned bool is not observed.
                Task.Run(() =>
                {
                    return EnterDiagnosticSession();
                });
            }
        }

        /// <summary>
        /// Process a CANOpen message
        /// </summary>
        /// <param name="messageEx"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnMessageReceived(CANMessageEx messageEx)
        {
            // Messages that are not CANOpenMessage, or that arrive while Node is not a
            // BP74ECANOpenNode, are dropped.
            CANOpenMessage message = messageEx as CANOpenMessage;
            if (message != null)
            {
                BP74ECANOpenNode cANOpenNode = Node as BP74ECANOpenNode;
                if (cANOpenNode != null)
                {
                    // The checks are exclusive and ordered, heartbeat then PDO then SDO; a message
                    // matching none of them is ignored.
                    if (message.IsHeartbeatMessage)
                    {
                        cANOpenNode.DeviceState = message.DeviceState;
                    }
                    else if (message.IsProcessDataObject)
                    {
                        // The PDO goes to the current transport first and is then re-raised to
                        // this service's subscribers, with this service as sender.
                        _primaryTransport.ProcessPDOResponse(message);
                        PDOMessageReceived(this, message);
                    }
                    else if (message.IsServiceDataObject)
                    {
                        // SDO traffic goes to the current primary transport, so after a swap
                        // replies reach the bootloader transport.
                        _primaryTransport.OnMessageReceived(message);
                    }
                }
            }
        }

        /// <summary>
        /// Read a parameter
        /// </summary>
        /// <param name="id"></param>
        /// <param name="properties"></param>
        /// <returns>ParameterValue or null</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ParameterValue Read(string id, ParameterProperties properties)
        {
            ParameterValue value = null;
            // The lock serialises reads with ExecuteSODRequest, which takes the same lock; Write,
            // ReflashFW and the diagnostic calls do not take it.
            lock (this)
            {
                // Non-CANOpen properties, and request types other than SDO or PDO, leave value
                // null.
                CANOpenParameterProperties canOpenPropertities = properties as CANOpenParameterProperties;
                if (canOpenPropertities != null)
                {
                    if(CANOpenRequestType.SDO == canOpenPropertities.RequestType)
                    {
                        // SDO reads here wait 250 ms for the response instead of ReadSDO's 2500 ms
                        // default, all while holding the lock.
                        value = ReadSDO(canOpenPropertities, 250);
                    }
                    else if (CANOpenRequestType.PDO == canOpenPropertities.RequestType)
                    {
                        value = ReadPDO(canOpenPropertities);
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Read PDO
        /// </summary>
        /// <param name="requestType">PDORequestType</param>
        /// <returns>byte[]</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public byte[] ReadPDO(PDORequestType requestType)
        {
            byte[] data = null;
            // Returns the raw payload for TPDO1 to TPDO3; any other request type returns null
            // without touching the transport.
            if (PDORequestType.TPDO1 == requestType)
            {
                data = _primaryTransport.ProcessPDORequest(CANOpenFunctionCode.TPDO1);
            }
            else if (PDORequestType.TPDO2 == requestType)
            {
                data = _primaryTransport.ProcessPDORequest(CANOpenFunctionCode.TPDO2);
            }
            else if (PDORequestType.TPDO3 == requestType)
            {
                data = _primaryTransport.ProcessPDORequest(CANOpenFunctionCode.TPDO3);
            }
            return data;
        }

        /// <summary>
        /// private
        /// Read a CANOpen PDO parameter
        /// </summary>
        /// <param name="properties">CANOpenParameterProperties</param>
        /// <returns>ParameterValue or null</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue ReadPDO(CANOpenParameterProperties properties)
        {
            byte[] data = null;
            if (PDORequestType.TPDO1 == properties.PDORequestType)
            {
                data = _primaryTransport.ProcessPDORequest(CANOpenFunctionCode.TPDO1);
            }
            else if (PDORequestType.TPDO2 == properties.PDORequestType)
            {
                data = _primaryTransport.ProcessPDORequest(CANOpenFunctionCode.TPDO2);
            }
            else if (PDORequestType.TPDO3 == properties.PDORequestType)
            {
                data = _primaryTransport.ProcessPDORequest(CANOpenFunctionCode.TPDO3);
            }

            // Null or empty payloads give null rather than an empty ParameterValue.
            if (data != null && data.Length != 0)
            {
                // Decoding always starts at offset 0 of the PDO payload; the position the helper
                // advances to is discarded.
                int dataReadPosition = 0;
                return _parameterValueHelper.BuildParameterValue(data, properties, ref dataReadPosition);
            }
            return null;
        }

        /// <summary>
        /// private
        /// Read a CANOpen SDO
        /// </summary>
        /// <param name="properties">CANOpenParameterProperties</param>
        /// <param name="waitTime">Wait time for the SDO to finsih</param>
        /// <returns>ParameterValue</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue ReadSDO(CANOpenParameterProperties properties, int waitTime = 2500)
        {
            // A null request means nothing was queued, and the read returns null.
            SDORequest request = _primaryTransport.AddSDORequest(properties);
            if(request != null)
            {
                // A value needs the event set within waitTime and a successful response; on a
                // timeout null is returned whatever arrives later.
                bool Success = request.ResetEvent.WaitOne(waitTime);
                if(Success && request.Rsponse != null && request.Rsponse.Success)
                {
                    int dataReadPosition = 0;
                    return _parameterValueHelper.BuildParameterValue(request.Rsponse.Data, properties, ref dataReadPosition);
                }
            }
            return null;
        }

        /// <summary>
        /// Write a parameter
        /// </summary>
        /// <param name="properties"></param>
        /// <param name="data">Data to write</param>
        /// <returns>true on success</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Write(ParameterProperties properties, byte[] data)
        {
            CANOpenParameterProperties canOpenPropertities = properties as CANOpenParameterProperties;
            if (canOpenPropertities != null)
            {
                // Only SDO writes are sent; PDO or non-CANOpen properties return false with
                // nothing sent.
                if(CANOpenRequestType.SDO == canOpenPropertities.RequestType)
                {
                    return WriteSDO(canOpenPropertities, data);
                }
            }
            return false;
        }

        /// <summary>
        /// private
        /// Write a CANOpen SDO
        /// </summary>
        /// <param name="properties">CANOpenParameterProperties</param>
        /// <param name="data">Data to write</param>
        /// <returns>true if successful</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteSDO(CANOpenParameterProperties properties, byte[] data)
        {
            bool success = false;
            // Each write is bracketed by enabling and disabling SDO write mode; if enabling fails
            // nothing is queued, and the result of disabling is not checked.
            if (_primaryTransport.EnableSDOWriteMode())
            {
                SDORequest request = _primaryTransport.AddSDOWriteRequest(properties, data);
                if (request != null)
                {
                    // Success is judged from Rsponse alone after the wait, whether the event was
                    // set or the 5000 ms ran out.
                    request.ResetEvent.WaitOne(5000);
                    if (request.Rsponse != null && request.Rsponse.Success)
                    {
                        success = true;
                    }
                }
                _primaryTransport.DisableSDOWriteMode();
            }
            return success;
        }

        /// <summary>
        /// Enter diagnostics session
        /// </summary>
        /// <returns>true if success</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool EnterDiagnosticSession()
        {
            bool success = false;
            BP74ECANOpenCommService commService = _commService as BP74ECANOpenCommService;
            // A session is requested only on the DL5 channel and only for IDs accepted by
            // ShouldRequestDiagnosticSession; otherwise false is returned with nothing sent.
            if (commService != null &&  BP74EEnumsAndConstants.DLChannel.DL5 == commService.Channel && ShouldRequestDiagnosticSession(Id))
            {
                SDORequest request = _primaryTransport.EnterDiagnosticSession();
                if (request != null)
                {
                    request.ResetEvent.WaitOne(5000);
                    // Success comes from the transport's DiagnosticSessionStatus after waiting up
                    // to 5000 ms, not from the request's response.
                    success = (_primaryTransport.DiagnosticSessionStatus == DiagnosticSessionStatus.AccessGranted);
                }
            }
            // Cleared on every return path so Node_BP74EDiagnosticSessionRequested can start a new
            // attempt.
            _requestingDiagnosticSession = false;
            return success;
        }

        /// <summary>
        /// returns true if a request for a diagnostic session is required
        /// </summary>
        /// <param name="nodeId">NodeID</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ShouldRequestDiagnosticSession(byte nodeId)
        {
            // Accepts 1 to 7, 100 and 126; for example 0 and 8 both give false because the range
            // check is strict at both ends.
            return (nodeId == 100 || nodeId == 126 || (nodeId > 0 && nodeId < 8));
        }

        /// <summary>
        /// Exit diagnostics session
        /// </summary>
        /// <returns>true if success</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool ExitDiagnosticSession()
        {
            // Uses the same ID set as ShouldRequestDiagnosticSession but has no channel check;
            // nodes outside the set report success without contacting the transport.
            if(Id == 100 || Id == 126 || (0 < Id && 8 > Id))
            {
                return _primaryTransport.ExitDiagnosticSession();
            }
            return true;
        }

        /// <summary>
        /// Re-flash Firmware
        /// </summary>
        /// <param name="data">byte[] data to write</param>
        /// <param name="crcCalculated">CRC16 of data</param>
        /// <returns>Success or fail</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ReflashFW(byte[] data, ushort crcCalculated)
        {
            bool success = false;
            SDORequest request = _primaryTransport.AddReflashFWRequest(data, crcCalculated);
            if(request != null)
            {
                // The wait has no timeout, so the caller blocks until the transport sets the
                // request's event.
                request.ResetEvent.WaitOne();
                if(request.Rsponse != null && request.Rsponse.Success)
                {
                    success = true;
                }
            }
            return success;
        }

        /// <summary>
        /// Execute a custom SDO request
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <param name="waitTime">The maximum time to wait for a respomse</param>
        /// <returns>true of acknowledged</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExecuteSODRequest(CANOpenMessage message, int waitTime = 1000)
        {
            // The lock is held for the whole wait, so a custom request and a parameter read never
            // overlap on this service.
            lock( this )
            {
                // Queued as a Custom request with no parameter properties; a null request gives
                // false.
                SDORequest request = _primaryTransport.AddSDORequest(message, null, SDORequestType.Custom);
                if (request != null)
                {

                    // False on timeout, on a missing response or on an unsuccessful response;
                    // waitTime defaults to 1000 ms.
                    if (request.ResetEvent.WaitOne(waitTime) && request.Rsponse != null)
                    {
                        if (request.Rsponse.Success)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Unlock a device
        /// </summary>
        /// <returns>success</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool OnUnlock()
        {
            // Unlocking maps onto enabling SDO write mode on the current transport, so after a
            // swap it acts on the bootloader transport.
            return _primaryTransport.EnableSDOWriteMode();
        }

        /// <summary>
        /// Lock a device
        /// </summary>
        /// <returns>success</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool OnLock()
        {
            // Locking disables SDO write mode on whichever transport is primary at the time of the
            // call.
            return _primaryTransport.DisableSDOWriteMode();
        }
    }
}
