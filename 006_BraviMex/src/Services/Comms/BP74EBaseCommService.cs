using CommServices.Services.Comms;
using CommServices.Services.RawCAN;
using CommServices.Services.VCIs;
using BraviMex.Models;
using Common;
using Common.Models;
using CommServices.Services;
using MetadataServices.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace BraviMex.Services.Comms
{
    /// <summary>
    /// Base for BP74E comm services: tracks the nodes expected on the selected channel and the node
    /// services that are active, and relays PDO messages to subscribers.
    /// </summary>
    internal abstract class BP74EBaseCommService : RawCANCommService
    {
        public event EventHandler ActiveNodeServicesChanged;
        public event EventHandler<CANOpenMessage> PDOMessageReceived;

        /// <summary>
        /// The active node services
        /// </summary>
        public ConcurrentDictionary<byte, IBP74ENodeService> ActiveNodeServices { get; private set;}

        /// <summary>
        /// Expected nodes on this channel
        /// </summary>
        protected List<byte> ExpectedNodes { get; private set; }

        private BP74EChannelProperties _currentChannelProperties;

        /// <summary>
        /// The channel proeprties
        /// </summary>
        protected BP74EChannelProperties CurrentChannelProperties
        { 
            get
            {
                return _currentChannelProperties;
            }
            set
            {
                _currentChannelProperties = value;
                // A null value clears the properties but leaves Channel unchanged.
                if (value != null)
                {
                    // When nothing matches, Channel keeps its previous value.
                    if (value.Id == "DL3")
                    {
                        Channel = BP74EEnumsAndConstants.DLChannel.DL3;
                    }
                    else if (value.Id == "DL5")
                    {
                        Channel = BP74EEnumsAndConstants.DLChannel.DL5;
                    }
                    else if (value.Id == "DL6")
                    {
                        Channel = BP74EEnumsAndConstants.DLChannel.DL6;
                    }
                }
            }
        }

        /// <summary>
        /// Get the channel
        /// </summary>
        public BP74EEnumsAndConstants.DLChannel Channel { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected BP74EBaseCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            // Empty handlers are attached so that raising either event never needs a null check.
            ActiveNodeServicesChanged += delegate {};
            PDOMessageReceived += delegate {};

            ActiveNodeServices = new ConcurrentDictionary<byte, IBP74ENodeService>();
            ExpectedNodes = new List<byte>();
        }

        /// <summary>
        /// Send a rwa CANOpen request
        /// </summary>
        /// <param name="message">CANMessageEx</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendRequest(CANMessageEx message)
        {
            _controller.VCIChannel.Send(_connectionID, message);
        }

        /// <summary>
        /// Handle a PDO message
        /// </summary>
        /// <param name="sender">The object sending the message</param>
        /// <param name="message">The message</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void BP74ECANOpenCommService_PDOMessageRecieved(object sender, CANOpenMessage message)
        {
            PDOMessageReceived(sender, message);
        }

        /// <summary>
        /// Handle communications being connected
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void OnConnect()
        {
            // Both collections are emptied and listeners are told before the new channel is
            // resolved. If any lookup below fails, the service is left with no expected nodes.
            ExpectedNodes.Clear();
            ActiveNodeServices.Clear();
            NotifyActiveNodeServicesChanged();

            // The system metadata is looked up by the controller's system type name. A missing
            // entry, missing channels, missing args or an unknown DL_Channel all leave
            // ExpectedNodes empty.
            BP74ESystemProperties systemProperties = MetadataService.SystemMetadata.GetSystemMetadata<BP74ESystemProperties>(_controller.SystemType.ToString());
            if(systemProperties != null && systemProperties.Channels != null)
            {
                if(_controller.AdditionalArgs != null)
                {
                    if(_controller.AdditionalArgs.TryGetValue("DL_Channel", out string channelId))
                    {
                        // Find returns null when no channel has this Id, which also leaves Channel
                        // as it was.
                        CurrentChannelProperties = systemProperties.Channels.Find((channel) => channel.Id == channelId);
                        if(CurrentChannelProperties != null)
                        {
                            CurrentChannelProperties.Nodes.ForEach((node) =>
                            {
                                ExpectedNodes.Add(node.Id);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Cache all the parameter properties
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void CacheAllParameterProperties()
        {
            List<string> pIds = MetadataService.SystemMetadata.GetAllParameterIds();
            if (pIds != null)
            {
                foreach (string parameterId in pIds)
                {
                    // The result is discarded. The loop runs only for the side effect of
                    // GetProperties on each parameter id.
                    ParameterProperties properties = GetProperties(parameterId);
                }
            }
        }

        /// <summary>
        /// Notify that active node services have changed
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void NotifyActiveNodeServicesChanged()
        {
            ActiveNodeServicesChanged(this, new EventArgs());
        }
    }
}
