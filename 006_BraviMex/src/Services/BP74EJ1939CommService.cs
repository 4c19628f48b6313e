using Applications.Core;
using Common;
using Common.Exceptions;
using Common.Models;
using BraviMex.Helper;
using BraviMex.Models;
using BraviMex.Services.Comms;
using BraviMex.Services.Diagnostic;
using CommServices;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using Torlalor.Utilities;
using MetadataServices.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MetadataServices.Metadata;

namespace BraviMex.Services
{
    /// <summary>
    /// Defines a BP74E J1939 communications service
    /// </summary>
    internal class BP74EJ1939CommService : BP74EBaseCommService, IBP74EJ1939CommService
    {
        #region Constructors

        /// <summary>
        /// Only the working directory and optional comms configurations go to the base; the
        /// parameter value helper is created once here and shared by every GetParameterValue call.
        /// </summary>
        public BP74EJ1939CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) :
            base(workingDir, commsConfigurations)
        {
            _parameterValueHelper = new BP74EParameterValueHelper();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets nodes that are detected as active
        /// </summary>
        public List<BP74ENode> ActiveNodes { get; private set; }

        #endregion

        #region IBP74EJ1939CommService

        /// <summary>
        /// BP74E services don't have diagnostic session behavior
        /// </summary>
        public void EnterDiagnosticSessionForAllNodes()
        {
            // Callers must not treat this as a no-op: any attempt to enter a diagnostic session on
            // this service fails with BadArguments.
            throw new DiagnosticException { ErrorCode = DiagnosticsErrorCodes.BadArguments };
        }

        /// <summary>
        /// BP74E services don't have diagnostic session behavior
        /// </summary>
        public void ExitDiagnosticSessionForAllNodes()
        {
            // Same rule as entering: exiting a session is rejected with BadArguments rather than
            // ignored.
            throw new DiagnosticException { ErrorCode = DiagnosticsErrorCodes.BadArguments };
        }

        /// <summary>
        /// Creates a parameter value from the specified byte[] based on the specified ParameterProperties.
        /// </summary>
        /// <param name="payload">The payload of a RawCAN message.</param>
        /// <param name="properties">the specified ParameterProperties.</param>
        /// <returns>Parameter value</returns>
        public ParameterValue GetParameterValue(byte[] payload, ParameterProperties properties)
        {
            // Decoding always starts at the first payload byte; the helper may advance the index,
            // but the result is local and discarded.
            int byteIndex = 0;
            return _parameterValueHelper.BuildParameterValue(payload, properties, ref byteIndex);
        }

        /// <summary>
        /// Opens a BP74E J1939 communications service.
        /// </summary>
        /// <param name="controller">A controller object representing a BP74E J1939 controller.</param>
        /// <param name="startTesterPresent">Indicates whether an asynchronous TesterPresent message will be sent before the connection ceases being alive.</param>
        /// <param name="cancellationToken">A cancellation token used to cancel the task in progress.</param>
        /// <returns>General comms service result and status.</returns>
        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            // Node detection and caching run only after the base connection succeeds; a null or
            // failed result is passed back unchanged.
            var connectionResult = await base.OpenConnection(controller, startTesterPresent, cancellationToken);
            if (connectionResult != null && connectionResult.IsSuccess)
            {
                // Send J1939 TP RTS and ETP RTS messages to detect available nodes
                OnConnect();
                // Reset before waiting so a signal left over from an earlier connection cannot end
                // this wait at once.
                _nodeDetectionResetEvent.Reset();
                // Waits at most 5000 ms for nodes to answer; the return value is ignored, so a
                // timeout falls through to the node count check below.
                _nodeDetectionResetEvent.WaitOne(5000);

                // Cache the BP74E J1939 parameter properties per node ID
                if (ActiveNodeServices.Count > 0)
                {
                    // Properties are cached only when at least one node answered during the wait.
                    CacheAllParameterProperties();
                }
                else
                {
                    // With no answering node the connection is closed before the NoComModulesFound
                    // result is returned, so no half-open channel is left behind.
                    CloseConnection();
                    return new CommsResult((CommsErrorCode)CommsErrCodes.NoComModulesFound);
                }
            }

            return connectionResult;
        }

        /// <summary>
        /// Resumes a BP74E J1939 communications service.
        /// </summary>
        /// <returns>General comms service result and status.</returns>
        public override async Task<ICommsResult> ResumeConnection()
        {
            var connectionResult = await base.ResumeConnection();
            if (connectionResult != null && connectionResult.IsSuccess)
            {
                // Send J1939 TP RTS and ETP RTS messages to detect available nodes
                OnConnect();
                // Reset before waiting so a signal from the earlier session cannot satisfy this
                // wait.
                _nodeDetectionResetEvent.Reset();
                // Same 5000 ms bound as OpenConnection; a timeout is not an error by itself.
                _nodeDetectionResetEvent.WaitOne(5000);

                // Cache the BP74E J1939 parameter properties.
                if (ActiveNodeServices.Count > 0)
                {
                    CacheAllParameterProperties();
                }
                else
                {
                    // Unlike OpenConnection, the connection is not closed here when no node
                    // answers; only the error result is returned.
                    return new CommsResult((CommsErrorCode)CommsErrCodes.NoComModulesFound);
                }
            }

            return connectionResult;
        }

        /// <summary>
        /// Closes an open BP74E J1939 communications service.
        /// </summary>
        public override void CloseConnection()
        {
            base.CloseConnection();
        }

        /// <summary>
        /// Reads the value of a specified parameter.
        /// </summary>
        /// <param name="id">The parameter ID.</param>
        /// <param name="nodeId">Node ID</param>
        /// <returns>A parameter value object.</returns>
        public ParameterValue Read(string id, byte nodeId)
        {
            // An unknown or not yet detected node gives null, as does a parameter with no
            // properties.
            if (ActiveNodeServices.TryGetValue(nodeId, out IBP74ENodeService nodeService))
            {
                var paramProperties = GetProperties(id);
                if (paramProperties != null)
                {
                    return nodeService.Read(id, paramProperties);
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the BP74E J1939 active diagnostic trouble codes.
        /// </summary>
        /// <param name="nodeId">Node ID</param>
        /// <returns>A list of DTCs</returns>
        public List<BP74EJ1939DTC> ReadJ1939ActiveDTC(byte nodeId)
        {
            // An unknown node gives an empty list, while a known node passes its list through as
            // is, which may be null.
            if (ActiveNodeServices.TryGetValue(nodeId, out IBP74ENodeService nodeService))
            {
                List<BP74EJ1939DTC> dtcList = nodeService.ReadJ1939ActiveDTC();

                // Get more information from DTC Metadata
                if (dtcList?.Count > 0)
                {
                    // Enrichment changes the DTC objects in place; the list reference itself is
                    // not replaced.
                    AddDTCDetailsFromMetadataIfExists(ref dtcList);
                }

                return dtcList;
            }

            return new List<BP74EJ1939DTC>();
        }

        /// <summary>
        /// Gets the BP74E J1939 inactive diagnostic trouble codes.
        /// </summary>
        /// <param name="nodeId">Node ID</param>
        /// <returns>A list of DTCs</returns>
        public List<BP74EJ1939DTC> ReadJ1939InactiveDTC(byte nodeId)
        {
            if (ActiveNodeServices.TryGetValue(nodeId, out IBP74ENodeService nodeService))
            {
                List<BP74EJ1939DTC> dtcList = nodeService.ReadJ1939InactiveDTC();

                // Get more information from DTC Metadata
                if (dtcList?.Count > 0)
                {
                    AddDTCDetailsFromMetadataIfExists(ref dtcList);
                }

                return dtcList;
            }

            return new List<BP74EJ1939DTC>();
        }

        private void AddDTCDetailsFromMetadataIfExists(ref List<BP74EJ1939DTC> dtcList)
        {
            // The feature metadata lookup repeats for every DTC; a DTC without a matching SPN and
            // FMI pair keeps its Description and FaultCode as received.
            foreach (BP74EJ1939DTC dtc in dtcList)
            {
                // Get J1939 DTC Feature Metadata
                var featureProperties = MetadataService.SystemMetadata.GetFeatureMetadata<BP74EDTCFeatureProperties>(BP74EEnumsAndConstants.J1939DTCsFeatureId);
                if (featureProperties?.DTCs?.Count > 0)
                {
                    // The first entry matching both SPN and FMI wins, so duplicate metadata
                    // entries after it are never used.
                    var dtcProperties = featureProperties.DTCs.FirstOrDefault(x => x.SPN == dtc.SPN && x.FMI == dtc.FMI);
                    if (dtcProperties != null)
                    {
                        dtc.Description = MetadataService.TranslationMetadata.Get(dtcProperties.DescMnemonic, TargetMetadataType.EngineeringDescription);
                        dtc.FaultCode = dtcProperties.Id;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the BP74E J1939 DTC freezeframe.
        /// </summary>
        /// <param name="nodeId">Node ID</param>
        /// <returns>A list of DTC freezeframe</returns>
        public List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame(byte nodeId)
        {
            // An unknown node gives an empty list rather than null.
            if (ActiveNodeServices.TryGetValue(nodeId, out IBP74ENodeService nodeService))
            {
                return nodeService.ReadJ1939FreezeFrame();
            }

            return new List<BP74EJ1939DTCFreezeFrame>();
        }

        /// <summary>
        /// Updating a parameter value is not supported.
        /// </summary>
        /// <param name="id">The parameter ID.</param>
        /// <param name="node">The node ID.</param>
        /// <param name="data">The new parameter value.</param>
        /// <returns>Never returns; always throws.</returns>
        public bool Write(string id, byte node, byte[] data)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Protected

        /// <summary>
        /// Called when a RawCAN message is received.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="args">The event arguments.</param>
        protected override void OnMessageReceived(object sender, MessageReceivedEventArgs args)
        {
            // Parse the RawCan message into J1939 message
            J1939Message message = new J1939Message(args.Message);
            // Frames from source addresses not in ExpectedNodes are dropped, so only expected
            // nodes can become active.
            if (ExpectedNodes.Contains(message.SourceAddress))
            {
                // The first frame from an expected address creates its node service; that is how
                // node detection fills ActiveNodeServices while OpenConnection waits.
                if (!ActiveNodeServices.TryGetValue(message.SourceAddress, out IBP74ENodeService nodeService))
                {
                    // Maintains BP74E J1939 ECU as one active node.
                    // Create a NodeService instance for this node, and add to the list.
                    nodeService = new BP74EJ1939NodeService(message.SourceAddress, this);
                    // TryAdd keeps the first instance if two frames race to add the same address;
                    // the local instance still handles this message.
                    ActiveNodeServices.TryAdd(nodeService.Id, nodeService);
                }

                // Let node service to handle the message
                nodeService?.OnMessageReceived(message);
            }
        }

        /// <summary>
        /// Gets the channel configuration for the specified controller.
        /// </summary>
        /// <param name="controller">A controller object.</param>
        /// <param name="startTesterPresent">Indicates whether an asynchronous TesterPresent message will be sent before the connection ceases being alive.</param>
        /// <returns>A dictionary of channel configurations.</returns>
        protected override VCIChannelConfiguration<string, object> GetChannelConfiguration(Controller controller, bool startTesterPresent)
        {
            VCIChannelConfiguration<string, object> channelConfiguration = new VCIChannelConfiguration<string, object>();
            channelConfiguration[BP74EEnumsAndConstants.BaudRate] = controller.BaudRate;
            // 0xFFFFFFFF is the largest unsigned 32-bit value, asking for the maximum receive
            // buffer size.
            channelConfiguration[BP74EEnumsAndConstants.RxBufferSize] = 0xFFFFFFFF;
            channelConfiguration[BP74EEnumsAndConstants.UseGlobalReception] = false;
            channelConfiguration[BP74EEnumsAndConstants.RxFilterArgs] = new byte[] { 0x2, 0x00, 0x40, 0x01, 0x02, 0x08, 0x08, 0x05 };
            // Kept as uint by the u suffix; the filter code and mask mode work with 29-bit
            // extended CAN identifiers.
            channelConfiguration[BP74EEnumsAndConstants.RxFilterCode] = 0x18EAFFFAu;
            channelConfiguration[BP74EEnumsAndConstants.RxFilterMode] = BP74EEnumsAndConstants.FilterMaskExtendedMode;
            return channelConfiguration;
        }

        /// <summary>
        /// Reads the properties for a specified parameter ID.
        /// </summary>
        /// <param name="paramId">The parameter ID.</param>
        /// <returns>A parameter properties object.</returns>
        protected override ParameterProperties ReadProperties(string paramId)
        {
            // Parameter properties are looked up as J1939ParameterProperties; an id without such
            // metadata gives null, which Read treats as unreadable.
            return MetadataService.SystemMetadata.GetParameterProperties<J1939ParameterProperties>(paramId);
        }

        /// <summary>
        /// Performs all the required communications for unlocking a BP74E J1939 node.
        /// </summary>
        /// <param name="node">Node to unlock</param>
        /// <returns>Result of the operation. Always false since unlocking doesn't apply to BP74E J1939 systems.</returns>
        public bool UnlockNode(byte node)
        {
            return false;
        }

        /// <summary>
        /// Performs all the required communications for locking a BP74E J1939 node.
        /// </summary>
        /// <param name="node">Node to lock</param>
        /// <returns>Result of the operation. Always false since locking doesn't apply to BP74E J1939 systems.</returns>
        public bool LockNode(byte node)
        {
            return false;
        }

        #endregion
    }
}
