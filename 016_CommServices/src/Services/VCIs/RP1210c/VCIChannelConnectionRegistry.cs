/*
 * Keeps one channel wrapper per connection id in a single dictionary. Add replaces any existing
 * entry for the same id. Assigning null through the indexer removes the entry instead of storing
 * null, so lookups return null only for absent ids.
 */
using System;
using System.Collections.Generic;
using Diagnostics.Communications;

namespace CommServices.Services.VCIs.RP1210c
{
    // Tracks connectionId -> RP1210ChannelWrapper
    internal sealed class VCIChannelConnectionRegistry
    {
        private readonly Dictionary<UInt32, RP1210ChannelWrapper> channelsByConnectionId;

        public VCIChannelConnectionRegistry()
        {
            this.channelsByConnectionId = new Dictionary<UInt32, RP1210ChannelWrapper>();
        }

        public void Add(UInt32 connectionId, RP1210ChannelWrapper wrapper)
        {
            // Overwrites if the connectionId already exists
            this.channelsByConnectionId[connectionId] = wrapper ?? throw new ArgumentNullException(nameof(wrapper));
        }

        public Boolean TryGet(UInt32 connectionId, out RP1210ChannelWrapper wrapper)
        {
            return this.channelsByConnectionId.TryGetValue(connectionId, out wrapper);
        }

        public RP1210ChannelWrapper GetOrNull(UInt32 connectionId)
        {
            // When the id is absent, TryGetValue leaves wrapper at its default, so null means "not
            // registered".
            this.channelsByConnectionId.TryGetValue(connectionId, out RP1210ChannelWrapper wrapper);
            return wrapper;
        }

        public RP1210ChannelWrapper this[UInt32 connectionId]
        {
            get => this.GetOrNull(connectionId);
            set
            {
                if (value == null) this.Remove(connectionId);
                else this.Add(connectionId, value);
            }
        }

        public Boolean Remove(UInt32 connectionId)
        {
            return this.channelsByConnectionId.Remove(connectionId);
        }

        /// <summary>
        /// This returns the live dictionary, not a copy. Adding or removing entries while a caller
        /// enumerates it makes the enumeration throw InvalidOperationException.
        /// </summary>
        public IEnumerable<KeyValuePair<UInt32, RP1210ChannelWrapper>> All()
        {
            return this.channelsByConnectionId;
        }

        /// <summary>
        /// This is also a live view of the keys, with the same rule about changes during
        /// enumeration.
        /// </summary>
        public IEnumerable<UInt32> ConnectionIds => this.channelsByConnectionId.Keys;
    }
}
