// Stand-in for the Diagnostics.Communications.Interop library, which is not here: one adapter whose channels pass frames to and from the ECU stand-in that a caller registers (Ecu, Bus, Unprompted); no hardware.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Diagnostics.Communications
{
    public sealed class RP1210ExplorerWrapper
    {
        public static RP1210ExplorerWrapper Instance { get; } = new RP1210ExplorerWrapper();

        private readonly Dictionary<RP1210AdapterMediatorWrapper, RP1210AdapterWrapper> adapters = new Dictionary<RP1210AdapterMediatorWrapper, RP1210AdapterWrapper>();
        private Vendor vendor;

        /// <summary>The ECU stand-in for diagnostic requests: (request CAN id, request bytes) to response bytes, or null for no answer.</summary>
        public Func<uint, byte[], byte[]> Ecu { get; set; }

        /// <summary>The ECU stand-in for raw frames: each frame sent gives the frames sent back.</summary>
        public Func<CANMessageWrapper, IEnumerable<CANMessageWrapper>> Bus { get; set; }

        /// <summary>The ECU stand-in's own frames (heartbeats): asked every 100 ms while a connection is open, what it gives is received like a reply.</summary>
        public Func<IEnumerable<CANMessageWrapper>> Unprompted { get; set; }

        public void Initialize(RP1210ExplorerInitializationContextWrapper context)
        {
            adapters.Clear();
            vendor = new Vendor { Name = "Stand-in" };
            vendor.Adapters.Add(new RP1210AdapterInfo { Id = 1, Name = "Adapter stand-in", Description = "No hardware: frames go to the registered ECU stand-in" });
        }

        public void Teardown()
        {
            vendor = null;
            adapters.Clear();
        }

        public List<Vendor> GetVendors() => vendor == null ? new List<Vendor>() : new List<Vendor> { vendor };

        public RP1210AdapterWrapper GetAdapter(Vendor v, RP1210AdapterInfo adapterInfo, RP1210AdapterMediatorWrapper mediator)
        {
            if (vendor == null || v?.Name != vendor.Name || !vendor.Adapters.Any(a => a.Id == adapterInfo?.Id))
                return null;
            if (!adapters.TryGetValue(mediator, out RP1210AdapterWrapper adapter))
                adapters[mediator] = adapter = new RP1210AdapterWrapper(this, mediator);
            return adapter;
        }
    }

    public class RP1210AdapterWrapper
    {
        internal RP1210AdapterWrapper(RP1210ExplorerWrapper explorer, RP1210AdapterMediatorWrapper mediator)
        {
            CANChannelWrapper inner = mediator == RP1210AdapterMediatorWrapper.J2534 ? new DPDUCANChannelWrapper(explorer) : (CANChannelWrapper)new RP1210CANChannelWrapper(explorer);
            DefaultChannel = new RP1210ChannelWrapper(1, inner);
            Channels = new List<RP1210ChannelWrapper> { DefaultChannel };
        }

        public List<RP1210ChannelWrapper> Channels { get; }

        public RP1210ChannelWrapper DefaultChannel { get; }
    }

    public class RP1210ChannelWrapper
    {
        internal RP1210ChannelWrapper(uint id, CANChannelWrapper internalChannel)
        {
            Id = id;
            InternalChannel = internalChannel;
        }

        public uint Id { get; }

        public CANChannelWrapper InternalChannel { get; }

        /// <summary>Returns the new connection's id, or uint.MaxValue on failure.</summary>
        public uint Connect(RP1210ChannelConfiguration configuration) => InternalChannel.Connect(configuration);

        public bool IsConnected(uint connectionId) => InternalChannel.IsConnected(connectionId);

        public bool Disconnect(uint connectionId) => InternalChannel.Disconnect(connectionId);
    }

    public abstract class CANChannelWrapper
    {
        private sealed class Connection
        {
            public RP1210ChannelConfiguration Configuration;
            public readonly BlockingCollection<CANMessageWrapper> Inbox = new BlockingCollection<CANMessageWrapper>();
            public Timer Ticks;
        }

        private static int lastConnectionId;
        private readonly ConcurrentDictionary<uint, Connection> connections = new ConcurrentDictionary<uint, Connection>();
        private readonly RP1210ExplorerWrapper explorer;

        protected CANChannelWrapper(RP1210ExplorerWrapper explorer)
        {
            this.explorer = explorer;
        }

        public event EventHandler<MessageReceivedEventArgs> MessageReceived = delegate { };

        internal uint Connect(RP1210ChannelConfiguration configuration)
        {
            if (configuration == null)
                return uint.MaxValue;
            uint id = (uint)Interlocked.Increment(ref lastConnectionId);
            Connection connection = connections[id] = new Connection { Configuration = configuration };
            connection.Ticks = new Timer(_ => Deliver(id, explorer.Unprompted?.Invoke()), null, 100, 100);
            return id;
        }

        internal bool IsConnected(uint connectionId) => connections.ContainsKey(connectionId);

        internal bool Disconnect(uint connectionId)
        {
            if (!connections.TryRemove(connectionId, out Connection connection))
                return false;
            connection.Ticks.Dispose();
            lock (connection)
                connection.Inbox.CompleteAdding();
            return true;
        }

        /// <summary>Next frame received on the connection; with waitTillRead it waits for one until the connection closes. A frame without data when none came.</summary>
        public CANMessageWrapper Read(uint connectionId, bool waitTillRead)
        {
            if (connections.TryGetValue(connectionId, out Connection connection) && connection.Inbox.TryTake(out CANMessageWrapper message, waitTillRead ? Timeout.Infinite : 0))
                return message;
            return new CANMessageWrapper();
        }

        /// <summary>Puts the frame on the bus: 0 when sent, -1 for an unknown connection.</summary>
        public short Send(uint connectionId, CANMessageWrapper message)
        {
            if (!connections.ContainsKey(connectionId))
                return -1;
            Deliver(connectionId, explorer.Bus?.Invoke(message));
            return 0;
        }

        private void Deliver(uint connectionId, IEnumerable<CANMessageWrapper> frames)
        {
            foreach (CANMessageWrapper frame in frames ?? Enumerable.Empty<CANMessageWrapper>())
                if (connections.TryGetValue(connectionId, out Connection connection))
                {
                    lock (connection)
                        if (!connection.Inbox.IsAddingCompleted)
                            connection.Inbox.Add(frame);
                    MessageReceived(this, new MessageReceivedEventArgs { ConnectionId = connectionId, Message = frame });
                }
        }

        public byte[] ExecuteRawRequest(uint connectionId, byte[] requestBytes, int timeoutMilliseconds) => ExecuteRawRequest(connectionId, requestBytes);

        /// <summary>Sends the request to the connection's send address; an empty array when no answer comes.</summary>
        public byte[] ExecuteRawRequest(uint connectionId, byte[] requestBytes)
        {
            return connections.TryGetValue(connectionId, out Connection connection) ? Request(connection.Configuration.TxAddress, requestBytes) : Array.Empty<byte>();
        }

        protected byte[] Request(uint requestId, byte[] requestBytes) => explorer.Ecu?.Invoke(requestId, requestBytes) ?? Array.Empty<byte>();

        protected RP1210ChannelConfiguration ConfigurationOf(uint connectionId) => connections.TryGetValue(connectionId, out Connection connection) ? connection.Configuration : null;
    }

    public class RP1210CANChannelWrapper : CANChannelWrapper
    {
        internal RP1210CANChannelWrapper(RP1210ExplorerWrapper explorer) : base(explorer) { }
    }

    public class DPDUCANChannelWrapper : CANChannelWrapper
    {
        internal DPDUCANChannelWrapper(RP1210ExplorerWrapper explorer) : base(explorer) { }

        /// <summary>Sends the request to each mapped ECU in ecus; the answers are keyed by their UniqueRespIdentifier.</summary>
        public Dictionary<uint, byte[]> ExecuteRawRequestFunctional(uint connectionId, byte[] requestBytes, int timeoutMilliseconds, uint[] ecus)
        {
            var results = new Dictionary<uint, byte[]>();
            foreach (EcuAddressMappingWrapper ecu in ConfigurationOf(connectionId)?.EcuMappings?.Where(m => ecus.Contains(m.UniqueRespIdentifier)) ?? Enumerable.Empty<EcuAddressMappingWrapper>())
            {
                byte[] response = Request(ecu.RequestId, requestBytes);
                if (response.Length > 0)
                    results[ecu.UniqueRespIdentifier] = response;
            }
            return results;
        }
    }
}
