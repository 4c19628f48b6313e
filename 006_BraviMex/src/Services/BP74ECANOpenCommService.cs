/*
 * Manages a CANopen network of BP74E nodes over a VCI channel. It filters incoming CAN frames,
 * routes them to per-node services, and creates those services from heartbeat frames. Reads,
 * writes, PDO reads, SDO requests, lock/unlock and firmware reflash calls go to the service
 * registered for a node id. A flag toggled by connect, resume, suspend and close gates incoming
 * traffic, and opening or resuming waits up to five seconds for heartbeats to fill the node map
 * before entering diagnostic sessions. Heartbeats from id 110 carry no identity, so they are
 * counted, and a ten-second timer later assigns them to PMU nodes in Unknown state or to a
 * fallback service.
 */
using Applications.Core;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using BraviMex.Services.Comms;
using CommServices.Services.VCIs;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Timers;
using BraviMex.Models;
using CommServices.Services;

namespace BraviMex.Services
{
    /// <summary>
    /// ActiveNodeServices, keyed by node id, is the registry that every public call here looks up;
    /// this class fills it from heartbeats and from the boot-up timer, and empties entries only
    /// through RemoveActiveNode.
    /// </summary>
    internal class BP74ECANOpenCommService : BP74EBaseCommService, IBP74ECANOpenCommService
    {
        /// <summary>
        /// Id of the last service entered into a diagnostic session by EnterDiagnosticSession;
        /// frames from id 94 are routed to the service with this id.
        /// </summary>
        byte _activeNodeId;
        /// <summary>
        /// Serializes Write, ReflashFW, ReadPDO and the raw-send path of ExecuteSODRequest, so only
        /// one of these runs at a time.
        /// </summary>
        readonly object _reflashLock = new object();
        /// <summary>
        /// Gate for OnMessageReceived: while false every incoming frame is dropped, so no node is
        /// detected and no service sees traffic.
        /// </summary>
        bool _readPDOMessages = true;
        /// <summary>
        /// Keyed by raw node id; only key 110 is used, holding how many id-110 heartbeats arrived
        /// without a matching service since the last timer expiry.
        /// </summary>
        readonly ConcurrentDictionary<byte, int> _expectedBootupIds = new ConcurrentDictionary<byte, int>();
        /// <summary>
        /// Ten-second window restarted by each unmatched id-110 heartbeat; on expiry
        /// BootupTimerExpired resolves the counted heartbeats.
        /// </summary>
        readonly System.Timers.Timer _bootUpTimer;
        /// <summary>
        /// First node that raised ReflashInitiated; cleared when a node with the same id raises
        /// ReflashCompleted. While it is a PMU, id-110 frames are routed to its id.
        /// </summary>
        private BP74ECANOpenNode canOpenNodeForReflash;
        private List<BP74ENode> _activeNodes;
        public List<BP74ENode> ActiveNodes { get => _activeNodes; private set => _activeNodes = value; }
        public BP74ECANOpenCommService(string workingDir,
            List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            _className = nameof(BP74ECANOpenCommService);
            // Interval in milliseconds; the timer is started only from OnMessageReceived.
            _bootUpTimer = new System.Timers.Timer(10000);
            _bootUpTimer.Elapsed += BootupTimerExpired;
        }




        /// <summary>
        /// Event handler for boot up timer. Add the boot up response as PDM if expected node not responded.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BootupTimerExpired(object sender, ElapsedEventArgs e)
        {
            // Copies are taken so the loops below iterate fixed arrays even if the live
            // collections change while this runs on the timer's thread-pool thread.
            var expectedNodes = _expectedBootupIds.ToArray();
            // If this array is empty the whole resolution is skipped: the id-110 count is left as
            // is and only the timer is stopped.
            var activeNodeServices = ActiveNodeServices.ToArray();
            //Add pdm service if new ESU may be detected.
            if (activeNodeServices != null && activeNodeServices.Length > 0)
            {
                var nodeServices = new List<BP74ECANOpenNode>();
                //Collect the active PMU nodes
                foreach (var nodeService in activeNodeServices)
                {
                    if (nodeService.Value != null)
                    {
                        // Only CANOpen nodes of MCU type PMU are candidates for absorbing
                        // unidentified id-110 heartbeats.
                        var node = nodeService.Value.Node as BP74ECANOpenNode;
                        if (node != null && MCUType.PMU == node.MCUType)
                        {
                            nodeServices.Add(node);
                        }
                    }
                }

                foreach (KeyValuePair<byte, int> nodeCheck in expectedNodes)
                {
                    if (nodeCheck.Key == 110)
                    {
                        int expectedESUNodes = nodeCheck.Value;
                        if (0 < expectedESUNodes)
                        {
                            // Each PMU still in Unknown state is taken as the source of one
                            // heartbeat and moved to Stopped. Example: a count of 2 with PMU
                            // states Unknown, some other state, Unknown marks the first and third
                            // and ends at 0.
                            foreach (var nodeService in nodeServices)
                            {
                                if (nodeService.DeviceState == CANOpenDeviceState.Unknown)
                                {
                                    nodeService.DeviceState = CANOpenDeviceState.Stopped;
                                    expectedESUNodes--;
                                }
                                // Checked after every node, so no further PMU is changed once all
                                // counted heartbeats are assigned.
                                if (expectedESUNodes == 0)
                                {
                                    break;
                                }
                            }
                            //Add the pdm node and add to active services
                            if (0 < expectedESUNodes)
                            {
                                // Heartbeats left over go to a fallback service: the one at id 1
                                // if registered, else the one at id 126, creating and registering
                                // id 126 when neither exists.
                                IBP74ENodeService pdmNodeService = null;
                                IBP74ENodeService oldPdmNodeService = null;
                                //Use the old pdm id if present, otherwise the default pdm id
                                if (!ActiveNodeServices.TryGetValue(1, out oldPdmNodeService))
                                {
                                    //Try if default id 126 present.
                                    if (!ActiveNodeServices.TryGetValue(126, out pdmNodeService))
                                    {
                                        pdmNodeService = new BP74ECANOpenNodeService(126, this);
                                        AddNodeService(pdmNodeService);
                                    }
                                }
                                // Exactly one of the two variables was filled above, so this picks
                                // whichever service was found or created.
                                var pdmNS = (oldPdmNodeService != null ? oldPdmNodeService : pdmNodeService) as BP74ECANOpenNodeService;
                                if (pdmNS != null)
                                {
                                    var pdmNode = pdmNS.Node as BP74ECANOpenNode;
                                    // A node being reflashed keeps its Reflashing state; any other
                                    // state becomes Stopped.
                                    if (pdmNode != null && CANOpenDeviceState.Reflashing != pdmNode.DeviceState)
                                    {
                                        pdmNode.DeviceState = CANOpenDeviceState.Stopped;
                                    }
                                }
                            }
                            // Reset after resolution, so the next burst of id-110 heartbeats
                            // starts counting from 1 again.
                            _expectedBootupIds[110] = 0;
                        }
                    }
                }
            }
            // Stopped explicitly because System.Timers.Timer repeats by default; the next
            // unmatched id-110 heartbeat starts it again.
            _bootUpTimer.Stop();
        }

        #region OverRideImplementation

        /// <summary>
        /// Discovery is part of opening: after a successful base open it waits for node detection,
        /// then closes the connection and returns MODULE_DISCOVERY_FAILED when CheckActiveNodes
        /// finds nothing.
        /// </summary>
        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = new CancellationToken())
        {
            ICommsResult result = await base.OpenConnection(controller, startTesterPresent, cancellationToken);
            if (result != null && result.IsSuccess)
            {
                OnConnect();
                // Reset before waiting so a signal left from an earlier connection cannot end the
                // wait at once; WaitOne returns on the signal or after 5000 ms, whichever comes
                // first.
                _nodeDetectionResetEvent.Reset();
                _nodeDetectionResetEvent.WaitOne(5000);
                //Validate if all nodes mentioned as must present is detected at start of connection with network.
                if (true == CheckActiveNodes())
                {
                    // Runs only after detection, since it iterates the registered services and
                    // records the last one in _activeNodeId.
                    EnterDiagnosticSession();
                    CacheAllParameterProperties();
                    _readPDOMessages = true;
                    return result;
                }
                else
                {
                    // Closing also sends exit-diagnostic-session to any services found and
                    // disables frame processing.
                    CloseConnection();
                    return new CommsResult(CommsErrorCode.MODULE_DISCOVERY_FAILED);
                }
            }
            return result;
        }

        /// <summary>
        /// Leaves the connection as it is and only makes OnMessageReceived drop incoming frames
        /// until ResumeCANOpenCommunication.
        /// </summary>
        public void SuspendCANOpenCommunication()
        {
            _readPDOMessages = false;
        }

        public void ResumeCANOpenCommunication()
        {
            _readPDOMessages = true;
        }

        public override void SuspendConnection()
        {
            // Frames are dropped before the base suspends, so none are processed during the
            // suspension.
            _readPDOMessages = false;
            base.SuspendConnection();
        }

        public override async Task<ICommsResult> ResumeConnection()
        {
            ICommsResult result = await base.ResumeConnection();
            if (result != null && result.IsSuccess)
            {
                OnConnect();
                // Enabled before the wait so heartbeats arriving during it reach OnMessageReceived
                // and can register nodes.
                _readPDOMessages = true;
                _nodeDetectionResetEvent.Reset();
                _nodeDetectionResetEvent.WaitOne(5000);
                //Validate if all nodes mentioned as must present is detected at start of connection with network.
                if (true == CheckActiveNodes())
                {
                    EnterDiagnosticSession();
                    CacheAllParameterProperties();
                    _readPDOMessages = true;
                    return result;
                }
                else
                {
                    CloseConnection();
                    return new CommsResult(CommsErrorCode.MODULE_DISCOVERY_FAILED);
                }
            }
            return result;
        }

        public override void CloseConnection()
        {
            // Exit-diagnostic-session is sent while the channel is still open, before the base
            // closes it.
            ExitDiagnosticSession();
            base.CloseConnection();
            _readPDOMessages = false;
        }

        /// <summary>
        /// Not taken under the shared lock. Returns null when the node has no registered service or
        /// the parameter id has no properties.
        /// </summary>
        public ParameterValue Read(string id, byte nodeId)
        {
            IBP74ENodeService ns;
            if (ActiveNodeServices.TryGetValue(nodeId, out ns))
            {
                var properties = GetProperties(id);
                if (properties != null)
                {
                    return ns.Read(id, properties);
                }
            }
            return null;
        }

        public bool Write(string id, byte node, byte[] data)
        {
            // Waits while a reflash, PDO read or raw SDO send holds the lock; returns false when
            // the node or parameter is unknown.
            lock (_reflashLock)
            {
                IBP74ENodeService ns;
                if (ActiveNodeServices.TryGetValue(node, out ns))
                {
                    var properties = GetProperties(id);
                    if (properties != null)
                    {
                        return ns.Write(properties, data);
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Unlike the private EnterDiagnosticSession, this does not update _activeNodeId, so id-94
        /// routing stays unchanged.
        /// </summary>
        public void EnterDiagnosticSessionForAllNodes()
        {
            foreach (IBP74ENodeService ns in ActiveNodeServices.Values)
            {
                ns.EnterDiagnosticSession();
            }
        }

        public void ExitDiagnosticSessionForAllNodes()
        {
            foreach (IBP74ENodeService ns in ActiveNodeServices.Values)
            {
                ns.ExitDiagnosticSession();
            }
        }

        public bool ReflashFW(byte nodeId, byte[] data, UInt16 crcCalculated)
        {
            // Holds the shared lock for the whole reflash, blocking Write, ReadPDO and raw SDO
            // sends meanwhile. Returns false when the node is unknown or its service is not a
            // CANOpen node service.
            lock (_reflashLock)
            {
                IBP74ENodeService ns;
                if (ActiveNodeServices.TryGetValue(nodeId, out ns))
                {
                    IBP74ECANOpenNodeService canOpenNode = ns as IBP74ECANOpenNodeService;
                    if (null != canOpenNode)
                    {
                        return canOpenNode.ReflashFW(data, crcCalculated);
                    }
                }
                return false;
            }

        }
        #endregion

        protected override MetadataServices.Models.ParameterProperties ReadProperties(string paramId)
        {
            // Metadata lookup typed as CANOpenParameterProperties for the given parameter id.
            return MetadataService.SystemMetadata.GetParameterProperties<CANOpenParameterProperties>(paramId);
        }

        protected override VCIChannelConfiguration<string, dynamic> GetChannelConfiguration(Controller controller,
            bool startTesterPresent)
        {
            // Standard (non-extended) CAN identifiers; baud rate and request/response ids come
            // from the controller.
            return new VCIChannelConfiguration<string, dynamic>
            {
                {BP74EConstants.BaudRateKey, controller.BaudRate},
                {BP74EConstants.ReceiveCANIDKey, controller.ResponseCANID},
                {BP74EConstants.UseExtendedIdKey, false},
                {BP74EConstants.SendCANIDKey, controller.RequestCANID},
                {BP74EConstants.VCITimeoutKey, BP74EConstants.VciBufferTimeout}
            };
        }

        protected override void OnMessageReceived(object sender, CommServices.Services.RawCAN.MessageReceivedEventArgs args)
        {
            // Dropped while suspended, after close, or after SuspendCANOpenCommunication.
            if (false == _readPDOMessages)
            {
                return;
            }
            var message = new CANOpenMessage(args.Message);
            // Accepts only ids listed in ExpectedNodes plus 94 and 110; anything else is ignored
            // before any lookup. Id 111 passes only if ExpectedNodes contains it.
            if (!(ExpectedNodes.Contains(message.NodeId)||
                 94 == message.NodeId ||
                110 == message.NodeId))
            {
                return;
            }

            // Stays 0xff for id 110 when no PMU is reflashing, so unless a service is registered
            // under 0xff, a heartbeat there is counted as an unidentified bootup.
            byte nodeId = 0xff;
            IBP74ENodeService nodeService = null;
            switch (message.NodeId)
            {
                //Esu Bootup message will not contain anything to identify source.
                // If not actively collecting, no identification possible.
                case 110:
                    {
                        if (null != canOpenNodeForReflash &&
                            MCUType.PMU == canOpenNodeForReflash.MCUType)
                        {
                            //No way to confirm the ESU node id. So generically map with active ESU.
                            nodeId = canOpenNodeForReflash.Id;
                        }
                        break;
                    }
                //Messages from id 111 are handled by node 100.
                case 111:
                    {
                        nodeId = 100;
                        break;
                    }

                default:
                    {
                        nodeId = message.NodeId;
                        break;
                    }
            }

            // If no service exists for _activeNodeId, an id-94 frame falls through to the normal
            // lookup under 94.
            if ((94 == message.NodeId) && ActiveNodeServices.TryGetValue(_activeNodeId, out nodeService))
            {
                //Messages from this id go to the node last entered into diagnostic session.
            }
            else if (!ActiveNodeServices.TryGetValue(nodeId, out nodeService))
            {
                //Only heartbeat messages create a new active node.
                if (message.IsHeartbeatMessage)
                {
                    //Get other type for specific handling.
                    BP74ECANOpenNodeService tempService = new BP74ECANOpenNodeService(nodeId, this);
                    var node = tempService.Node as BP74ECANOpenNode;
                    if (node != null)
                    {
                        switch (message.NodeId)
                        {
                            case 110:
                                int expectedESUCount;
                                // One unidentified bootup per heartbeat. Example: three id-110
                                // heartbeats, each within ten seconds of the previous, leave 3
                                // here for BootupTimerExpired.
                                if (_expectedBootupIds.TryGetValue(message.NodeId, out expectedESUCount))
                                {
                                    _expectedBootupIds[message.NodeId] = ++expectedESUCount;
                                }
                                else
                                {
                                    _expectedBootupIds.TryAdd(message.NodeId, 1);
                                }
                                // Setting Interval on a running System.Timers.Timer restarts its
                                // count, so each new heartbeat pushes expiry ten seconds further
                                // out.
                                _bootUpTimer.Interval = 10000;
                                _bootUpTimer.Start();
                                break;
                            // A heartbeat from id 28 (the PMU) registers services for nodes 1 to 15
                            // and for the id 28 node itself.
                            case 28:
                                // Ids 1 through 15; AddNodeService ignores duplicates, so repeated
                                // PMU heartbeats add nothing new.
                                for (int i = 1; i < 16; i++)
                                {
                                    AddNodeService(new BP74ECANOpenNodeService((byte)i, this));
                                }
                                nodeService = tempService;
                                break;
                            case 111:
                                node.DeviceState = CANOpenDeviceState.Stopped;
                                break;
                            default:
                                nodeService = tempService;
                                break;
                        }
                        // State is taken from the heartbeat frame itself.
                        node.DeviceState = message.DeviceState;
                        //Track reflashing progress for nodes.
                        node.ReflashInitiated += OnReflashInitiated;
                        node.ReflashCompleted += OnReflashCompleted;

                        // AddNodeService ignores null, so only the branches that assign
                        // nodeService (id 28 and the default) register a new service here.
                        AddNodeService(nodeService);
                    }
                }
            }
            // The service found or just created also handles the frame that led to it, so the
            // first heartbeat is processed by the node service.
            if (nodeService != null)
            {
                nodeService.OnMessageReceived(message);
            }
        }

        /// <summary>
        /// Event handler for reflash initiation.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReflashInitiated(object sender, EventArgs e)
        {
            // Only the first initiator is kept; a second node starting while one is tracked is
            // ignored.
            if (null == canOpenNodeForReflash)
            {
                var node = sender as BP74ECANOpenNode;

                if (null != node)
                {
                    canOpenNodeForReflash = node;
                }
            }
        }

        /// <summary>
        /// Event handler for reflash completion.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnReflashCompleted(object sender, EventArgs e)
        {
            var node = canOpenNodeForReflash;
            if (null != node)
            {
                var completedNode = sender as BP74ECANOpenNode;
                // Only completion of the tracked node's id clears the field; completion of any
                // other node leaves it set.
                if (null != completedNode && completedNode.Id == node.Id)
                {
                    canOpenNodeForReflash = null;
                }
            }
        }

        private void AddNodeService(IBP74ENodeService nodeService)
        {
            // TryAdd fails on a duplicate id, so an existing service is never replaced and PDO
            // handlers are subscribed once per registered service.
            if (null != nodeService && ActiveNodeServices.TryAdd(nodeService.Id, nodeService))
            {
                NotifyActiveNodeServicesChanged();
                (nodeService as IBP74ECANOpenNodeService).PDOMessageReceived += BP74ECANOpenCommService_PDOMessageRecieved;
            }
        }

        public void RemoveActiveNode(byte nodeId)
        {
            // Notifies only when the id was present; a missing id is a no-op.
            if (ActiveNodeServices.ContainsKey(nodeId))
            {
                IBP74ENodeService ns;
                ActiveNodeServices.TryRemove(nodeId, out ns);
                NotifyActiveNodeServicesChanged();
            }
        }

        private void ExitDiagnosticSession()
        {
            // Same loop as ExitDiagnosticSessionForAllNodes; called from CloseConnection.
            foreach (IBP74ENodeService ns in ActiveNodeServices.Values)
            {
                ns.ExitDiagnosticSession();
            }
        }

        private void EnterDiagnosticSession()
        {
            foreach (IBP74ENodeService ns in ActiveNodeServices.Values)
            {
                // Overwritten on every iteration, so it ends as the id of the last service
                // enumerated; with no services it keeps its prior value.
                _activeNodeId = ns.Id;
                ns.EnterDiagnosticSession();
            }
        }

        private bool CheckActiveNodes()
        {
            // Returns true whenever at least one service is registered; the result is false only
            // when the map is null or empty, and the must-present lookup just gives an earlier
            // true when that node is active.
            var node = CurrentChannelProperties.Nodes.Find(v => v.MustPresent);
            if (node != null && ActiveNodeServices != null && ActiveNodeServices.Keys.Contains(node.Id))
            {
                return true;
            }
            else
            {
                // find any active nodes
                if (ActiveNodeServices != null && ActiveNodeServices.Count > 0)
                {
                    return true;
                }
            }
            return false;
        }

        public byte[] ReadPDO(byte node, PDORequestType requestType)
        {
            // Under the shared lock; returns null when the node is unknown or not served by a
            // CANOpen node service.
            lock (_reflashLock)
            {
                IBP74ENodeService nodeService;
                if (ActiveNodeServices.TryGetValue(node, out nodeService))
                {
                    IBP74ECANOpenNodeService canOpenNodeService = nodeService as IBP74ECANOpenNodeService;
                    if (canOpenNodeService != null)
                    {
                        return canOpenNodeService.ReadPDO(requestType);
                    }
                }
                return null;
            }
        }

        public bool ExecuteSODRequest(CANOpenMessage message, int waitTime, bool forceSend)
        {
            IBP74ENodeService ns;
            // A registered CANOpen service handles the request with waitTime and its result is
            // returned; forceSend is not consulted on that path.
            if (ActiveNodeServices.TryGetValue(message.NodeId, out ns))
            {
                IBP74ECANOpenNodeService canOpenNodeService = ns as IBP74ECANOpenNodeService;
                if (canOpenNodeService != null)
                {
                    return canOpenNodeService.ExecuteSODRequest(message, waitTime);
                }
            }
            // With no such service, ids 110 and 111 or a forced request send the raw frame under
            // the shared lock; true then means sent, not answered.
            if ((110 == message.NodeId || 111 == message.NodeId) || forceSend)
            {
                lock (_reflashLock)
                {
                    SendRequest(message);
                    return true;
                }
            }
            return false;
        }

        public bool UnlockNode(byte node)
        {
            // Logs entry at debug level when enabled, returns the service's Unlock result or false
            // for an unknown node, and turns any exception into a logged error and false.
            string functionName = "UnlockNode";
            try
            {
                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.L_DEBUG))
                {
                    List<Argument> argumentList = new List<Argument>()
                    {
                        new Argument(){ Name = "node", Value = node, Type = "byte" },
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.L_DEBUG, CommonStrings.MethStarted, _className, functionName, argumentList),
                        Applications.Core.LogLevel.L_DEBUG);
                }

                bool result = false;
                IBP74ENodeService ns;
                if (ActiveNodeServices.TryGetValue(node, out ns))
                {
                    if (null != ns)
                    {
                        result = ns.Unlock();
                    }
                }
                // Completion logging is not guarded by CanLogMsg; the debug level is passed to
                // WriteLine instead.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.L_DEBUG,
                                     CommonStrings.MethCompleted, _className, functionName, null,
                                     new ReturnValue() { Type = "bool", Value = result }),
                                     Applications.Core.LogLevel.L_DEBUG);
                return result;
            }
            catch (Exception exc)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.L_ERROR,
                        CommonStrings.MethException, _className, functionName, null, null, exc),
                        Applications.Core.LogLevel.L_ERROR);
                return false;
            }
        }

        public bool LockNode(byte node)
        {
            // Mirrors UnlockNode with the service's Lock call, including the debug logging and the
            // false result on an unknown node or exception.
            string functionName = "LockNode";
            try
            {
                if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.L_DEBUG))
                {
                    List<Argument> argumentList = new List<Argument>()
                    {
                        new Argument(){ Name = "node", Value = node, Type = "byte" },
                    };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.L_DEBUG, CommonStrings.MethStarted, _className, functionName, argumentList),
                        Applications.Core.LogLevel.L_DEBUG);
                }

                bool result = false;
                IBP74ENodeService ns;
                if (ActiveNodeServices.TryGetValue(node, out ns))
                {
                    if (null != ns)
                    {
                        result = ns.Lock();
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.L_DEBUG,
                                     CommonStrings.MethCompleted, _className, functionName, null,
                                     new ReturnValue() { Type = "bool", Value = result }),
                                     Applications.Core.LogLevel.L_DEBUG);
                return result;
            }
            catch (Exception exc)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.L_ERROR,
                        CommonStrings.MethException, _className, functionName, null, null, exc),
                        Applications.Core.LogLevel.L_ERROR);
                return false;
            }
        }
    }
}
