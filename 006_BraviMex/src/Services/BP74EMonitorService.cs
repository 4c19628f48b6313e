using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using BraviMex.Services.Comms;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace BraviMex.Services
{
    /// <summary>
    /// Defines a monitor service for the BP74E CE6.
    /// </summary>
    internal class BP74EMonitorService : MonitorService, IBP74EMonitorService
    {
        #region Private fields

        /// <summary>
        /// Maps node ID to the parameter IDs monitored on it; the same ID may be monitored on
        /// several nodes but only once per node.
        /// </summary>
        private readonly Dictionary<byte, List<string>> _monitorRequestsPerNode;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new BP74EMonitorService instance for ECU with the associated id and data service.
        /// </summary>
        public BP74EMonitorService(string id, IDataService dataService) : base(id, dataService)
        {
            _monitorRequestsPerNode = new Dictionary<byte, List<string>>();
        }

        #endregion

        #region IBP74EMonitorService

        /// <summary>
        /// Adds a parameter to the monitor service.
        /// </summary>
        /// <param name="id">Id of the parameter to be added</param>
        /// <param name="nodeId">Node associated with the parameter</param>
        /// <returns>True if the parameter was added properly, false otherwise</returns>
        public bool AddParameter(string id, byte nodeId)
        {
            bool result = false;
            // Returns false without touching state when the data service is missing, not
            // initialized, or not a BP74EDataService.
            if ((_dataService != null) && _dataService.IsInitialized)
            {
                BP74EDataService bp74EDataService = _dataService as BP74EDataService;
                if (bp74EDataService != null)
                {
                    // Both the per-node map and InternalParameters are changed under this lock so
                    // the two stay in step.
                    lock (InternalParameters)
                    {
                        // The parameter is read before registering it, so an ID that cannot be
                        // read on this node is never added.
                        IParameter parameter = bp74EDataService.Read(id, nodeId, ReadWriteFlags.RawMode);
                        if (parameter != null)
                        {
                            if (!_monitorRequestsPerNode.TryGetValue(nodeId, out List<string> monitoredParameters))
                            {
                                monitoredParameters = new List<string>();
                                _monitorRequestsPerNode.Add(nodeId, monitoredParameters);
                            }

                            // A duplicate request for the same node returns false and adds nothing
                            // to InternalParameters.
                            if (!monitoredParameters.Contains(id))
                            {
                                // The parameter is not part of the monitor list, add it
                                monitoredParameters.Add(id);
                                InternalParameters.Add(parameter);
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Adds a parameter to the monitor service.
        /// </summary>
        /// <param name="parameter">Parameter to be added</param>
        /// <param name="nodeId">Node associated with the parameter</param>
        /// <returns>True if the parameter was added properly, false otherwise</returns>
        public bool AddParameter(IParameter parameter, byte nodeId)
        {
            bool result = false;
            if ((_dataService != null) && _dataService.IsInitialized)
            {
                BP74EDataService bp74EDataService = _dataService as BP74EDataService;
                if (bp74EDataService != null)
                {
                    lock (InternalParameters)
                    {
                        // A null parameter returns false; unlike the id overload, nothing is read
                        // from the node first.
                        if (parameter != null)
                        {
                            if (!_monitorRequestsPerNode.TryGetValue(nodeId, out List<string> monitoredParameters))
                            {
                                monitoredParameters = new List<string>();
                                _monitorRequestsPerNode.Add(nodeId, monitoredParameters);
                            }

                            // Duplicates are detected by parameter.ID per node, the same rule as
                            // the id overload.
                            if (!monitoredParameters.Contains(parameter.ID))
                            {
                                monitoredParameters.Add(parameter.ID);
                                InternalParameters.Add(parameter);
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }
        #endregion

        #region Protected Methods

        // Override the ReadMonitors method since BP74E has the nodes concept and every parameter is attached to a specified node
        // so cannot simply read all parameters when start monitoring
        protected override void ReadMonitors()
        {
            // A registered callback replaces the per-node reads entirely.
            if (_monitorCallback != null)
            {
                _monitorCallback();
                return;
            }

            if (_dataService is IBP74EDataService BP74EDataService)
            {
                // The map is copied under the InternalParameters lock and the copy is iterated, so
                // adding a parameter during a pass does not change the collection being enumerated.
                List<KeyValuePair<byte, List<string>>> snapshot;
                lock (InternalParameters)
                {
                    snapshot = _monitorRequestsPerNode.Select(kv => new KeyValuePair<byte, List<string>>(kv.Key, kv.Value.ToList())).ToList();
                }
                foreach (var entry in snapshot)
                {
                    foreach (var parameterId in entry.Value)
                    {
                        // Raw mode is used since the monitor list shouldn't be enriched with additional metadata
                        BP74EDataService.Read(parameterId, entry.Key, ReadWriteFlags.RawMode);
                    }
                }
            }
        }
        #endregion
    }
}
