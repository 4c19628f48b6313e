/*
 * Wraps a dictionary of channel settings. The indexer reads with a descriptive error or writes
 * with overwrite, Add and AddRange insert only new keys, and enumeration yields the stored pairs.
 */
using System.Collections;
using System.Collections.Generic;

namespace CommServices.Services.VCIs
{
    public class VCIChannelConfiguration<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Dictionary<TKey, TValue> _configurations;
        public VCIChannelConfiguration()
        {
            _configurations = new Dictionary<TKey, TValue>();
        }
        public TValue this[TKey key]
        {
            get
            {
                if (_configurations.TryGetValue(key, out var value))
                {
                    return value;
                }
                // A missing key throws with the key in the message instead of returning a default.
                throw new KeyNotFoundException($"The key '{key}' was not found in the configuration.");
            }
            // Setting an existing key replaces its value, where Add would throw.
            set { _configurations[key] = value; }
        }
        public bool ContainsKey(TKey key)
        {
            return _configurations.ContainsKey(key);
        }
        public void AddRange(Dictionary<TKey, TValue> configurations)
        {
            if (configurations != null)
            {
                foreach (var config in configurations)
                {
                    // A key that is already present throws here and leaves the entries added
                    // before it in place; a null argument adds nothing.
                    _configurations.Add(config.Key, config.Value);
                }
            }
        }
        public void Add(TKey key, TValue value)
        {
            _configurations.Add(key, value);
        }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _configurations.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
