/*
 * Wraps one RP1210 adapter as a vehicle communication interface. The constructor stores the vendor
 * and adapter info, then LoadVCI asks the RP1210 explorer for the adapter through the J2534
 * mediator, builds one channel object per adapter channel keyed by its id, picks the default
 * channel and records the details. Each channel object gets GetRP1210ChannelWrapper as a callback,
 * so it can fetch its channel wrapper later through either the native or the J2534 mediator. A
 * separate simulator channel with id uint.MaxValue is kept outside the channel dictionary.
 */
using Applications.Core;
using CommServices.Services.VCIs.SimulationVCI;
using Common;
using Common.Models;
using Diagnostics.Communications;
using System;
using System.Collections.Generic;

namespace CommServices.Services.VCIs.RP1210c
{
    /// <summary>
    /// Class holding RP1210c (J2534) VCI.
    /// </summary>
    internal class RP1210cVehicleCommunicationInterface
        : IVehicleCommunicationInterface
    {
        private readonly string _CLASS_NAME;
        private VCIDetails _vciDetails = null;

        private readonly Vendor _vendor;
        private readonly RP1210AdapterInfo _rp1210AdapterInfo;
        /// <summary>
        /// Channel objects keyed by adapter channel id. Only LoadVCI fills this, so it stays empty
        /// when no adapter is found.
        /// </summary>
        private readonly Dictionary<uint, IVCIChannel> _channels;
        /// <summary>
        /// Held apart from _channels, so it is reachable only through SimulationChannel, not
        /// through GetChannel or Channels.
        /// </summary>
        private readonly SimulatorVCIChannel _simulationChannel;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="vciVendor"></param>
        /// <param name="rP1210AdapterInfo"></param>
        public RP1210cVehicleCommunicationInterface(Vendor vciVendor,
            RP1210AdapterInfo rP1210AdapterInfo)
        {
            _CLASS_NAME = "RP1210cVehicleCommunicationInterface()";
            string _METHOD_NAME = "RP1210cVehicleCommunicationInterface()";
            // The argument list is built only when DEBUG logging is on. The null-conditional
            // operators let this log line run even with null arguments.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "vciVendor", Value = vciVendor?.Name, Type = "Vendor" });
                arguments.Add(new Argument() { Name = "rP1210AdapterInfo", Value = rP1210AdapterInfo?.Name, Type = "RP1210AdapterInfo" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invoked", _CLASS_NAME, _METHOD_NAME, arguments), LogLevel.DEBUG);
            }
            _vendor = vciVendor;
            _rp1210AdapterInfo = rP1210AdapterInfo;
            // Both fields and this dictionary must be set before LoadVCI runs, because it reads
            // them and adds to the dictionary.
            _channels = new Dictionary<uint, IVCIChannel>();
            LoadVCI();
            // uint.MaxValue is used as the simulator channel's id.
            _simulationChannel = new SimulatorVCIChannel(uint.MaxValue);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited OK", _CLASS_NAME, _METHOD_NAME), LogLevel.DEBUG);
        }

        /// <summary>
        /// Loads the VCI details.
        /// </summary>
        private void LoadVCI()
        {
            string _METHOD_NAME = "LoadVCI()";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invoked", _CLASS_NAME, _METHOD_NAME), LogLevel.DEBUG);

            // Cleared first so that the details always reflect this load.
            _vciDetails = null;
            List<uint> channelIds = new List<uint>();

            RP1210AdapterWrapper adapter = RP1210ExplorerWrapper.Instance.GetAdapter(
                _vendor,
                _rp1210AdapterInfo,
                RP1210AdapterMediatorWrapper.J2534);
            // With no adapter, no channels are created, DefaultChannel stays null and the details
            // below carry an empty id list.
            if (adapter != null)
            {
                // Get the adapter's channels.
                foreach (RP1210ChannelWrapper channel in adapter.Channels)
                {
                    uint channelId = channel.Id;
                    channelIds.Add(channelId);
                    // Dictionary.Add throws if the adapter lists the same id twice. The channel
                    // receives GetRP1210ChannelWrapper as a delegate rather than a wrapper
                    // instance, so it resolves the wrapper whenever it needs one.
                    _channels.Add(channelId, new RP1210VCIChannel(channelId,
                        GetRP1210ChannelWrapper));
                    // Is the new channel the default channel?
                    if (channelId == adapter.DefaultChannel.Id)
                    {
                        // If no listed channel matches the adapter's default id, DefaultChannel
                        // stays null.
                        DefaultChannel = _channels[channelId];
                    }
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No RP1210 adapter found", _CLASS_NAME, _METHOD_NAME), LogLevel.ERROR);
            }

            // Save details.
            _vciDetails = new VCIDetails(
                _rp1210AdapterInfo.Name,
                _rp1210AdapterInfo.Description,
                channelIds,
                _rp1210AdapterInfo.Id,
                _vendor.Name);
        }

        /// <summary>
        /// Gets the VCI's details.
        /// </summary>
        public IVCIDetails VCIDetails => _vciDetails;

        /// <summary>
        /// Gets the default channel.
        /// </summary>
        public IVCIChannel DefaultChannel { get; private set; } = null;

        /// <summary>
        /// Gets the specified RP1210 channel wrapper.
        /// </summary>
        /// <param name="channelID"></param>
        /// <param name="mediatorType"></param>
        /// <returns></returns>
        internal RP1210ChannelWrapper GetRP1210ChannelWrapper(
            uint channelID,
            MediatorType mediatorType)
        {
            string _METHOD_NAME = "GetRP1210ChannelWrapper()";
            List<Argument> arguments = new List<Argument>()
            {
                new Argument() { Name = "channelID", Value = channelID },
                new Argument() { Name = "mediatorType", Value = mediatorType },
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invoked", _CLASS_NAME, _METHOD_NAME, arguments), LogLevel.DEBUG);

            // The adapter is looked up again on every call rather than cached.
            // MediatorType.Default maps to the Native mediator and any other value to J2534. For
            // example, Default with channel 2 returns channel 2 of the native adapter.
            RP1210AdapterWrapper adapter = RP1210ExplorerWrapper.Instance.GetAdapter(
                _vendor,
                _rp1210AdapterInfo,
                mediatorType == MediatorType.Default
                    ? RP1210AdapterMediatorWrapper.Native
                    : RP1210AdapterMediatorWrapper.J2534);
            if (adapter != null)
            {
                // Get the adapter's channels.
                foreach (RP1210ChannelWrapper channel in adapter.Channels)
                {
                    // The first channel with a matching id is returned.
                    if (channel.Id == channelID)
                    {
                        if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited OK", _CLASS_NAME, _METHOD_NAME), LogLevel.DEBUG);
                        }
                        return channel;
                    }
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "No RP1210 adapter found", _CLASS_NAME, _METHOD_NAME), LogLevel.ERROR);
            }
            // Returns null when the adapter is missing or has no channel with that id, so callers
            // must check the result.
            return null;
        }

        /// <summary>
        /// Gets the channel for the specified ID.
        /// </summary>
        /// <param name="channelID"></param>
        /// <returns></returns>
        public IVCIChannel GetChannel(uint channelID)
        {
            string _METHOD_NAME = "GetChannel()";
            List<Argument> arguments = new List<Argument>()
            {
                new Argument() { Name = "channelID", Value = channelID },
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Invoked", _CLASS_NAME, _METHOD_NAME, arguments), LogLevel.DEBUG);

            // TryGetValue leaves channel null for an unknown id, so this returns null rather than
            // throwing. The simulator channel is not in the dictionary, so its id finds nothing
            // here unless the adapter also uses that id.
            _channels.TryGetValue(channelID, out IVCIChannel channel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exited OK", _CLASS_NAME, _METHOD_NAME), LogLevel.DEBUG);
            return channel;
        }

        /// <summary>
        /// Gets the available channels.
        /// </summary>
        public IEnumerable<IVCIChannel> Channels => _channels.Values;

        /// <summary>
        /// Gets the simulation channel.
        /// </summary>
        public IVCIChannel SimulationChannel => _simulationChannel;
    }
}
