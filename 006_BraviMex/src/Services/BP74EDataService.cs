/*
 * Keeps a per-node cache of BP74E devices found by the communication service and passes reads,
 * writes, diagnostics, PDO, J1939, firmware and lock requests to whichever comm-service interfaces
 * the injected service implements. When the comm service reports a change in its node services,
 * the node dictionary is merged under a lock. Each CANOpen node then gets an MCU type, name and
 * execution mode from its channel and id, and its detection-state events keep the ActiveNodes set
 * up to date. Parameter reads are cached per node through the AddOrUpdateCache override, and Read
 * returns that per-node cached object. Migration metadata is loaded lazily from embedded resources
 * and reused on later calls.
 */
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using BraviMex.Models;
using BraviMex.Services.Comms;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace BraviMex.Services
{
    /// <summary>
    /// NOTES: 
    /// The BP74E data service will manage the management of cached nodes (including a regsitried list of node ids), 
    ///     as well as the detection / reading / writing of parameters.
    /// </summary>
    internal class BP74EDataService : DataService, IBP74EDataService
    {
        #region Constructors
        
        /// <summary>
        /// Each event gets an empty handler first, so later raises need no null check. The node
        /// dictionary and its read-only view must exist before the refresh at the end of the
        /// constructor. Comm-service events are wired only when the service is a
        /// BP74ECANOpenCommService; otherwise PDO and raw CAN traffic is never forwarded.
        /// </summary>
        public BP74EDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
            // initializations
            ActiveNodesChanged += (sender, e) => { };
            PDOMessageReceived += (sender, e) => { };
            RawCANMessageReceived += (sender, e) => { };

            ActiveNodes = new HashSet<BP74ENode>();

            _className = Resources.getBP74EDataService;
            _nodes = new ObservableDictionary<byte, BP74ENode>();
            // NodesCache wraps _nodes rather than copying it, so later additions and replacements
            // show through while callers cannot modify it.
            NodesCache = new ReadOnlyDictionary<byte, BP74ENode>(_nodes);

            // subscribe to comm service events
            BP74ECANOpenCommService commService = service as BP74ECANOpenCommService;
            if (commService != null)
            {
                commService.ActiveNodeServicesChanged += OnRefreshActiveNodeServices;
                commService.PDOMessageReceived += OnPDOMessageReceived;
                commService.MessageReceived += OnMessageReceived;
            }

            // This first pass picks up node services that were already active before the
            // subscriptions above existed. It runs even for a service that is not CANOpen, because
            // the refresh checks for BP74EBaseCommService on its own.
            OnRefreshActiveNodeServices(this, new EventArgs());
        }

        /// <summary>
        /// Relays the comm service's raw CAN traffic to this service's subscribers and keeps the
        /// original sender.
        /// </summary>
        private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            RawCANMessageReceived(sender, e);
        }

        private void OnPDOMessageReceived(object sender, CANOpenMessage e)
        {
            PDOMessageReceived(sender, e);
        }

        /// <summary>
        /// Does nothing when the comm service lacks IBP74ECANOpenCommService; the resume and
        /// raw-send methods below behave the same way.
        /// </summary>
        public void SuspendCANOpenCommunication()
        {
            IBP74ECANOpenCommService commService = CommService as IBP74ECANOpenCommService;
            if (commService != null)
                commService.SuspendCANOpenCommunication();
        }

        public void ResumeCANOpenCommunication()
        {
            IBP74ECANOpenCommService commService = CommService as IBP74ECANOpenCommService;
            if (commService != null)
                commService.ResumeCANOpenCommunication();
        }

        public void SendRawCANMessage(CANMessageEx message)
        {
            IBP74ECANOpenCommService commService = CommService as IBP74ECANOpenCommService;
            if (commService != null)
                commService.SendRequest(message);
        }
        #endregion

        #region NodeService Events
        /// <summary>
        /// Merges the comm service's current node services into _nodes by node id. A new id is
        /// added. For an id whose node object changed, the old node is unsubscribed and dropped
        /// from ActiveNodes before being replaced. An unchanged node is left alone, so its
        /// DetectionStateChanged handler is never attached twice. Entries are only added or
        /// replaced here, never removed, and only BP74ECANOpenNode instances get the handler,
        /// property update and active-state update.
        /// </summary>
        private void OnRefreshActiveNodeServices(object sender, EventArgs e)
        {
            // The lock serialises refreshes, since this runs both from the constructor and from
            // the service's change event.
            lock (_nodes)
            {
                if (CommService is BP74EBaseCommService commService)
                {                 
                    foreach (IBP74ENodeService nodeService in commService.ActiveNodeServices.Values)
                    {
                        BP74ECANOpenNode newNode = null;
                        if (_nodes.TryGetValue(nodeService.Id, out BP74ENode existingNode))
                        {
                            if (existingNode != nodeService.Node)
                            {
                                if (existingNode is BP74ECANOpenNode oldNode)
                                {
                                    oldNode.DetectionStateChanged -= OnUpdateActiveNodes;
                                    if (ActiveNodes.Remove(oldNode))
                                        OnActiveNodesChanged();
                                }
                                _nodes[nodeService.Id] = nodeService.Node;
                                newNode = nodeService.Node as BP74ECANOpenNode;
                            }
                        }
                        else
                        {
                            _nodes.Add(nodeService.Id, nodeService.Node);
                            newNode = nodeService.Node as BP74ECANOpenNode;
                        }

                        if (newNode != null)
                        {
                            newNode.DetectionStateChanged += OnUpdateActiveNodes;
                            // The channel name selects which naming rules UpdateNodeProperties
                            // applies, for example the CAN1 CANOpen id ranges.
                            UpdateNodeProperties(newNode, commService.Channel.ToString());
                            UpdateNodeActiveState(newNode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by a node whenever its detection state changes; senders that are not CANOpen
        /// nodes are ignored.
        /// </summary>
        private void OnUpdateActiveNodes(object sender, EventArgs e)
        {
             if (sender is BP74ECANOpenNode node)
                UpdateNodeActiveState(node);
        }
        
        /// <summary>
        /// A detected node is added once, and ActiveNodesChanged is raised only on an actual
        /// insertion. An undetected node is removed, and the event is raised whether or not the
        /// node was in the set.
        /// </summary>
        private void UpdateNodeActiveState(BP74ECANOpenNode node)
        {
            if (node.IsDetected)
            {
                if (!ActiveNodes.Contains(node))
                {
                    ActiveNodes.Add(node);
                    OnActiveNodesChanged();
                }
            }
            else
            {
                ActiveNodes.Remove(node);
                OnActiveNodesChanged();
            }
        }

        /// <summary>
        /// Returns true only when the comm service supports CANOpen and its reflash reports
        /// success; with no such service the result is false, not an exception.
        /// </summary>
        public bool ReflashFW(byte nodeId, byte[] data, ushort crcCalculated)
        {
            if (CommService is IBP74ECANOpenCommService commService && commService.ReflashFW(nodeId, data, crcCalculated))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Sets MCU type, display name and execution mode from the channel and node id. It does
        /// nothing for a null node, an empty channel name, or any channel other than CAN0, CAN1 and
        /// CAN2.
        /// </summary>
        private static void UpdateNodeProperties(BP74ENode node, string channelName)
        {
            if (!string.IsNullOrEmpty(channelName) && node != null)
            {
                string nodeIdString = node.Id.ToString(Common.NativeMethods.Resources.HEX_PREFIX);

                switch (channelName)
                {
                    case Common.NativeMethods.Constants.CAN0:
                        // On CAN0 only the function node is classified; any other id keeps its
                        // current type, name and mode.
                        if (FUNCTION_NODE_ID == node.Id)
                        {
                            node.MCUType = MCUType.BMC;
                            node.ExecutionMode = NodeExecutionMode.Application;
                            node.Name = $"BMC [{nodeIdString}";
                        }
                        break;
                    case Common.NativeMethods.Constants.CAN1:
                        // The CAN1 rules apply only to CANOpen nodes, because they read
                        // DeviceState.
                        if (node is BP74ECANOpenNode canOpenNode)
                        {
                            // && binds tighter than ||, so the PMU branch matches ids 1 to 7, 126
                            // or 110. For example, id 5 becomes PMU, while id 8 matches neither
                            // branch: it keeps its type and name but still gets an execution mode
                            // below.
                            if (MOTHER_BOARD_NODE_ID == node.Id || DIAGNOSTIC_NODE_ID == node.Id)
                            {
                                canOpenNode.MCUType = MCUType.BMC;
                                canOpenNode.Name = $"BMC [{nodeIdString}";
                            }
                            else if (PMU_SELECTOR_NODEID_0 < node.Id && PMU_SELECTOR_NODEID_8 > node.Id ||
                                PMU_FIRST_NODE_ID == node.Id || PMU_SECOND_NODE_ID == node.Id)
                            {
                                canOpenNode.MCUType = MCUType.PMU;
                                canOpenNode.Name = $"PMU [{nodeIdString}";
                            }

                            // A node in Bootup device state is marked NodeExecutionMode.CANOpen;
                            // every other state maps to Application.
                            canOpenNode.ExecutionMode = canOpenNode.DeviceState == CANOpenDeviceState.Bootup ? NodeExecutionMode.CANOpen : NodeExecutionMode.Application;
                        }
                        break;
                    case Common.NativeMethods.Constants.CAN2:
                        // On CAN2 every node is classified: id 28 as PMU and any other id as BMU,
                        // all in Application mode.
                        if (BATTERY_MCU_NODE_ID == node.Id)
                        {
                            node.MCUType = MCUType.PMU;
                            node.Name = $"PMU [{nodeIdString}";
                        }
                        else
                        {
                            node.MCUType = MCUType.BMU;
                            node.Name = $"BMU [{nodeIdString}";
                        }

                        node.ExecutionMode = NodeExecutionMode.Application;
                        break;
                    default:
                        break;
                }
            }
        }
        
        /// <summary>
        /// Raises through the handler list seeded in the constructor, so no subscriber check is
        /// needed.
        /// </summary>
        protected virtual void OnActiveNodesChanged()
        {
            ActiveNodesChanged(this, new EventArgs());
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// IsInitialized is set only after base initialization returns, so it stays unset if the
        /// base throws.
        /// </summary>
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            base.Initialize(subSystemCommServices);
            IsInitialized = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Raised each time ActiveNodes gains or loses a node, including removals while a node is
        /// being replaced.
        /// </summary>
        public event EventHandler<EventArgs> ActiveNodesChanged;

        public event EventHandler<CANOpenMessage> PDOMessageReceived;

        public event EventHandler<MessageReceivedEventArgs> RawCANMessageReceived;
        #endregion

        #region Properties

        /// <summary>
        /// Gets the set of active nodes.
        /// </summary>
        public HashSet<BP74ENode> ActiveNodes { get; private set; }

        /// <summary>
        /// Get a read-only dictionary of nodes, keyed by node id, representing
        /// nodes discovered.
        /// </summary>
        public ReadOnlyDictionary<byte, BP74ENode> NodesCache { get; private set; }
        #endregion

        #region IBP74EDataService Methods
        /// <summary>
        /// Reads from the device through IBP74ECommService, and a non-null value is cached as a
        /// successful parameter. A missing service, a null value or an exception falls through to
        /// building a parameter with OperationFailed status, so callers get a status instead of an
        /// exception. In both cases the node's cached object is returned when one exists.
        /// </summary>
        public IParameter Read(string id, byte nodeId, ReadWriteFlags flags = ReadWriteFlags.None)
        {
            try
            {
                IBP74ECommService commService = CommService as IBP74ECommService;
                var value = commService?.Read(id, nodeId);
                if (value != null)
                    return NodeCached(BuildAndUpdateCachedParameter(GetProperties(id), value, nodeId, true), id, nodeId);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }

            return NodeCached(BuildAndUpdateCachedParameter(GetProperties(id), null, nodeId, new ReadWriteStatus() { Status = Common.Status.OperationFailed }, true), id, nodeId);
        }

        // The base cache lookup misses BP74E's per-node cache, so the node's live cached object is returned.
        private IParameter NodeCached(IParameter built, string id, byte nodeId) =>
            _nodes.TryGetValue(nodeId, out BP74ENode node) && node.ParametersCache.TryGetValue(id, out IParameter cached) ? cached : built;

        /// <summary>
        /// Returns the comm service's result, or false when the service is missing or throws; the
        /// exception is logged, not rethrown. The parameter cache is not touched here.
        /// </summary>
        public bool Write(string id, byte nodeId, byte[] data, ReadWriteFlags flags = ReadWriteFlags.None)
        {
            try
            {
                IBP74ECommService commService = CommService as IBP74ECommService;
                if (commService != null)
                    return commService.Write(id, nodeId, data);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.Log(ex, LogLevel.Error);
            }

            return false;
        }
        #endregion

        #region J1939 Methods
        /// <summary>
        /// Without J1939 support this returns an empty list rather than null, and the other two
        /// J1939 reads do the same.
        /// </summary>
        public List<BP74EJ1939DTC> ReadJ1939ActiveDTC(byte nodeId)
        {
            IBP74EJ1939CommService commService = CommService as IBP74EJ1939CommService;
            if (commService != null)
                return commService.ReadJ1939ActiveDTC(nodeId);

            return new List<BP74EJ1939DTC>();
        }

        public List<BP74EJ1939DTC> ReadJ1939InactiveDTC(byte nodeId)
        {
            IBP74EJ1939CommService commService = CommService as IBP74EJ1939CommService;
            if (commService != null)
                return commService.ReadJ1939InactiveDTC(nodeId);

            return new List<BP74EJ1939DTC>();
        }

        public List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame(byte nodeId)
        {
            IBP74EJ1939CommService commService = CommService as IBP74EJ1939CommService;
            if (commService != null)
                return commService.ReadJ1939FreezeFrame(nodeId);

            return new List<BP74EJ1939DTCFreezeFrame>();
        }
        #endregion

        #region Diagnostics Methods
        /// <summary>
        /// Does nothing when the service lacks IBP74ECommService; the exit method below behaves the
        /// same way.
        /// </summary>
        public void EnterDiagnosticSessionForAllNodes()
        {
            IBP74ECommService commService = CommService as IBP74ECommService;
            if (commService != null)
                commService.EnterDiagnosticSessionForAllNodes();
        }

        public void ExitDiagnosticSessionForAllNodes()
        {
            IBP74ECommService commService = CommService as IBP74ECommService;
            if (commService != null)
                commService.ExitDiagnosticSessionForAllNodes();
        }

        /// <summary>
        /// waitTime and forceSend are passed straight to the comm service. The result is true only
        /// if a CANOpen service exists and the request succeeds.
        /// </summary>
        public bool ExecuteSODRequest(CANOpenMessage message, int waitTime = 1000, bool forceSend = false)
        {
            if (CommService is IBP74ECANOpenCommService commService && commService.ExecuteSODRequest(message, waitTime, forceSend))
                return true;
            else
                return false;
        }
        #endregion

        #region PDO Methods
        /// <summary>
        /// Returns null, not an empty array, when no CANOpen service is available.
        /// </summary>
        public byte[] ReadPDO(byte node, PDORequestType requestType)
        {
            IBP74ECANOpenCommService commService = CommService as IBP74ECANOpenCommService;
            if (commService != null)
                return commService.ReadPDO(node, requestType);

            return null;
        }
        #endregion

        #region Migration Metholds
        /// <summary>
        /// Loads the pack migration schema once from an embedded resource and caches it. Each call
        /// returns DataSet.Clone, which copies tables and constraints but no rows, so callers fill
        /// their own copy without altering the cached template.
        /// </summary>
        internal DataSet GetPackMigrationTemplate()
        {
            DataSet ds = null;
            if (_migrationTemplate == null)
            {
                using (Stream embeddedXSDStreamResult = typeof(BP74EDataService).Assembly.GetManifestResourceStream(Resources.BP74E_PackMigrationTemplate))
                {
                    _migrationTemplate = new DataSet();
                    _migrationTemplate.ReadXmlSchema(embeddedXSDStreamResult);
                }
            }

            if (_migrationTemplate != null)
                ds = _migrationTemplate.Clone();

            return ds;
        }

        /// <summary>
        /// Returns an empty list unless the node is cached, has parameters, and the migration
        /// configuration loads. Rows are picked from the config table with a filter built from the
        /// resource format string and rrVersion, then each one is read from the node.
        /// </summary>
        internal List<PMUDataMigrationParameter> GetPMUDataMigrationParameters(byte rrVersion, byte nodeId)
        {
            var ret = new List<PMUDataMigrationParameter>();

            if (_nodes.TryGetValue(nodeId, out BP74ENode bp74ENode) && bp74ENode != null && bp74ENode.Parameters != null)
            {
                LoadPMUMigrations();

                if (_configs != null)
                {
                    // Select runs on a Copy of the table, so the query leaves the cached
                    // configuration untouched.
                    var drs = _configs.Tables[Resources.ConfigType].Copy().Select(String.Format(Resources.BootRomVersion, rrVersion));
                    return GetParameters(drs, bp74ENode);
                }

            }

            return ret;
        }

        /// <summary>
        /// Each row names a parameter id in its display column. That parameter is read live through
        /// Read, costing one device read per row, and is paired with the row's source value. Rows
        /// whose read returns null are skipped.
        /// </summary>
        private List<PMUDataMigrationParameter> GetParameters(DataRow[] drs, BP74ENode node)
        {
            var ret = new List<PMUDataMigrationParameter>() { };
            foreach (DataRow dr in drs)
            {
                var paramID = dr[Resources.DisplayParam].ToString();
                var parameter = Read(paramID, node.Id, ReadWriteFlags.CategoryII);
                if (parameter != null)
                {
                    var migrationParam = new PMUDataMigrationParameter(parameter, dr[Resources.Source].ToString());
                    ret.Add(migrationParam);
                }
            }

            return ret;
        }

        /// <summary>
        /// Loads the migration configuration XML once. On any failure _configs is reset to null and
        /// the error is logged, so callers see no configuration and the next call tries again.
        /// </summary>
        private void LoadPMUMigrations()
        {
            if (_configs == null)
            {
                try
                {
                    Assembly thisAssembly = typeof(BP74EDataService).Assembly;
                    using (Stream embeddedXSDStreamResult = thisAssembly.GetManifestResourceStream(
                        Resources.ResourceName))
                    {
                        _configs = new DataSet();
                        _configs.ReadXml(embeddedXSDStreamResult);
                    }
                }
                catch (Exception ex)
                {
                    _configs = null;
                    MsgLogger.Instance.Log(ex, LogLevel.Error);
                }
            }
        }
        #endregion

        #region Overridden Metholds
        /// <summary>
        /// String parameters arrive as byte arrays and are converted here, while other types use
        /// the base conversion. A null raw value leaves DisplayValue unchanged.
        /// </summary>
        protected override void UpdateDisplayValue(Parameter parameter)
        {
            if (parameter.DataType == ValueDataType.TYPE_STRING && parameter.RawValue.Value != null)
            {
                // We need to special-case the conversion of strings from 
                // byte arrays.                
                Byte[] v = (Byte[])parameter.RawValue.Value;

                // Check for product or serial numbers, which are formatted.                
                if (parameter.Properties.DisplayFormat.StartsWith(Resources.PRODUCTSERIALNUMERIC))
                {
                    // Removes the marker prefix and fills placeholders 0 to 3 with the first four
                    // bytes as integers, so the raw value needs at least four bytes. For example,
                    // bytes 1,2,3,4 with a remaining format of {0}-{1}-{2}-{3} give 1-2-3-4.
                    String format = parameter.Properties.DisplayFormat.Replace(Resources.PRODUCTSERIALNUMERIC_PREFIX, "");
                    parameter.DisplayValue = String.Format(format, (Int32)v[0], (Int32)v[1], (Int32)v[2], (Int32)v[3]);
                }
                else
                {
                    // We special case the conversion from Byte[] to String because
                    // we might receive extra data after the node name, so only
                    // printable characters are kept.                    
                    parameter.DisplayValue = Encoding.UTF8.GetString(v.Where(elem => elem >= 0x20 && elem <= 0x7f).ToArray());
                }
            }
            else if (parameter.RawValue.Value != null)
            {
                base.UpdateDisplayValue(parameter);
            }
        }

        /// <summary>
        /// Stores parameters in the owning node's ParametersCache rather than a shared cache. A
        /// null parameter, or an id not yet in _nodes, is dropped. An existing entry is updated in
        /// place with UpdateSelfFrom, so any object NodeCached returned earlier keeps receiving new
        /// values.
        /// </summary>
        protected override void AddOrUpdateCache(IParameter parameter, byte nodeId = 0)
        {
            if (parameter != null && _nodes.TryGetValue(nodeId, out BP74ENode node))
            {
                if (node.ParametersCache.TryGetValue(parameter.ID, out IParameter existingParameter))
                    existingParameter?.UpdateSelfFrom(parameter);
                else
                    node.ParametersCache.Add(parameter.ID, parameter);
            }
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Node ids that UpdateNodeProperties uses to classify nodes on each channel.
        /// </summary>
        private const byte FUNCTION_NODE_ID = 243;
        private const byte MOTHER_BOARD_NODE_ID = 100;
        private const byte DIAGNOSTIC_NODE_ID = 111;
        /// <summary>
        /// Exclusive bounds: only ids strictly between 0 and 8 fall in the PMU range.
        /// </summary>
        private const byte PMU_SELECTOR_NODEID_0 = 0;
        private const byte PMU_SELECTOR_NODEID_8 = 8;
        private const byte PMU_FIRST_NODE_ID = 126;
        private const byte PMU_SECOND_NODE_ID = 110;
        private const byte BATTERY_MCU_NODE_ID = 28;

        /// <summary>
        /// Class name taken from resources and written into the UnlockNode and LockNode log
        /// entries.
        /// </summary>
        private string _className;
        /// <summary>
        /// Node cache keyed by node id; it also serves as the lock object during refreshes.
        /// </summary>
        private readonly ObservableDictionary<byte, BP74ENode> _nodes;
        /// <summary>
        /// Migration configuration, loaded lazily; null until loaded or after a failed load.
        /// </summary>
        private DataSet _configs;
        /// <summary>
        /// Schema-only template cached after the first load; callers only ever receive clones of
        /// it.
        /// </summary>
        private DataSet _migrationTemplate;
        #endregion

        #region New UnlockNode method
        /// <summary>
        /// Perform the machine state transitions required to get a 
        /// device to "unlocked" state.
        /// </summary>
        /// <param name="node">The node the owner wishes to unlock.</param>
        /// <returns>true, if the node is unlocked; otherwise, false.</returns>
        public bool UnlockNode(byte node)
        {
            string logName = nameof(UnlockNode);

            try
            {
                // The argument list is built only when debug logging is enabled, whereas the
                // leaving message below is built on every call.
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
                {
                    var args = new List<Argument> { new Argument { Name = Resources.NODE, Value = node, Type = Resources.TYPE_BYTE } };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Resources.ENTERING, _className, logName, args, null), LogLevel.Debug);
                }

                bool ret = false;

                // Without a CANOpen comm service the result stays false.
                if (CommService is IBP74ECANOpenCommService commService)
                    ret = commService.UnlockNode(node);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Resources.LEAVING, _className, logName,
                    null, new ReturnValue() { Type = Resources.TYPE_BOOLEAN, Value = ret }), LogLevel.Debug);
                return ret;
            }
            catch (Exception ex)
            {
                // Exceptions from the service or from logging are logged at error level and turned
                // into a false result.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Resources.CAUGHT, _className, logName, null, null, ex), LogLevel.Error);
                return false;
            }
        }
        /// <summary>
        /// Perform the machine state transitions required to get a 
        /// device from unlocked to "default" state.
        /// </summary>
        /// <param name="node">The node the owner wishes to lock.</param>
        /// <returns>true, if the node is locked; otherwise, false.</returns>
        public bool LockNode(byte node)
        {
            string logName = nameof(LockNode);

            try
            {
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
                {
                    var args = new List<Argument> { new Argument { Name = Resources.NODE, Value = node, Type = Resources.TYPE_BYTE } };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Resources.ENTERING, _className, logName, args, null), LogLevel.Debug);
                }

                bool ret = false;

                // Follows the same pattern as UnlockNode: false without a CANOpen service or on
                // any exception.
                if (CommService is IBP74ECANOpenCommService commService)
                    ret = commService.LockNode(node);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Resources.LEAVING, _className, logName,
                    null, new ReturnValue() { Type = Resources.TYPE_BOOLEAN, Value = ret }), LogLevel.Debug);
                return ret;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Resources.CAUGHT, _className, logName, null, null, ex), LogLevel.Error);
                return false;
            }
        }
        #endregion
    }
}
