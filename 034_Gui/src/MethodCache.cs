/*
 * Caches handlers by integer method id and keeps the cache small by evicting entries that go
 * unused. Find returns an entry's shared handler, or else a per-caller handler chosen by the
 * calling method's declaring type, and counts each hit. Add stores handlers, and on every 501st
 * call it first runs CompilePrimeList. That pass evicts entries from the previous sample that got
 * no hits since they were sampled, then takes a new sample.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

internal sealed class MethodCache
{
    private int _tickCount;
    private Dictionary<int, MethodCache.CacheEntry> _recordHash;
    private List<MethodCache.CacheEntry> _copyList;

    public MethodCache()
    {
      _recordHash = new Dictionary<int, MethodCache.CacheEntry>();
    }

    /// <summary>
    /// Returns null when the id is unknown, or when a static-only entry has no handler for the
    /// caller's declaring type.
    /// </summary>
    public CachedHandler Find(int methodId, MethodBase callingMethod)
    {
      CachedHandler handler = null;
      MethodCache.CacheEntry entry;
      if (_recordHash.TryGetValue(methodId, out entry))
      {
        if (entry.Handler != null)
        {
          ++entry.Hits;
          handler = entry.Handler;
        }
        else if (entry.IsDirect)
        {
          CachedHandler typeHandler;
          if (entry.HandlersByType.TryGetValue(callingMethod.DeclaringType, out typeHandler))
          {
            ++entry.Hits;
            handler = typeHandler;
          }
        }
      }
      return handler;
    }

    /// <summary>
    /// A static handler goes into the per-type map, where Dictionary.Add throws if that declaring
    /// type is already present. Any other handler overwrites Handler, which Find checks first.
    /// </summary>
    public void Add(int methodId, MethodBase callingMethod, CachedHandler handler)
    {
      ++_tickCount;
      if (_tickCount > 500)
      {
        _tickCount = 0;
        CompilePrimeList();
      }
      MethodCache.CacheEntry entry;
      if (!_recordHash.TryGetValue(methodId, out entry))
      {
        entry = new MethodCache.CacheEntry(methodId);
        _recordHash.Add(methodId, entry);
      }
      if (handler.IsStatic)
      {
        entry.IsDirect = true;
        if (entry.HandlersByType == null)
          entry.HandlersByType = new Dictionary<Type, CachedHandler>();
        entry.HandlersByType.Add(callingMethod.DeclaringType, handler);
      }
      else
        entry.Handler = handler;
    }

    /// <summary>
    /// Count is read before removals. Sampled entries whose Hits still equals the value recorded at
    /// sampling are removed. The others gain Weight and become eligible to be sampled again.
    /// </summary>
    private void CompilePrimeList()
    {
      int count = _recordHash.Count;
      if (_copyList != null)
      {
        foreach (MethodCache.CacheEntry entry in _copyList)
        {
          if (entry.Hits == entry.PreviousHits)
          {
            _recordHash.Remove(entry.Key);
          }
          else
          {
            ++entry.Weight;
            entry.PreviousHits = 0L;
          }
        }
      }
      // For example, 50 entries give a capacity of 10, and the cap is 1000.
      int capacity = Convert.ToInt32((double) count * 20.0 / 100.0);
      if (capacity > 1000)
        capacity = 1000;
      _copyList = new List<MethodCache.CacheEntry>(capacity);
      foreach (MethodCache.CacheEntry entry in _recordHash.Values)
      {
        if (_copyList.Count >= capacity)
          break;
        // Entries are sampled only when Weight is at most 3 and they are not already recorded.
        if (entry.Weight <= 3L && entry.PreviousHits == 0L)
        {
          entry.PreviousHits = entry.Hits;
          _copyList.Add(entry);
        }
      }
    }


    private sealed class CacheEntry
    {
      internal int Key;
      internal long Hits;
      internal long PreviousHits;
      internal long Weight;
      internal CachedHandler Handler;
      internal bool IsDirect;
      internal Dictionary<Type, CachedHandler> HandlersByType;

      public CacheEntry(int key)
      {
        Key = key;
      }
    }
}
