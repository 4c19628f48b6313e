/*
 * Wraps a Dictionary for read-only lookups that never throw for a missing key or a null source.
 * The indexer returns default(TValue) instead, so for int values a missing key yields 0 and for
 * reference types it yields null.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;



namespace Applications.Core
{
    public class FallbackReadOnlyDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> source;



        [MethodImpl(MethodImplOptions.NoInlining)]
        public FallbackReadOnlyDictionary(Dictionary<TKey, TValue> source)
        {
            this.source = source;
        }



        public TValue this[TKey key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                var value = default(TValue);

                if (this.source != null)
                {
                    this.source.TryGetValue(key, out value);
                }

                return value;
            }
        }
    }
}
