using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Applications.Core
{
    /// <summary>
    /// Dictionary that raises CollectionChanged and PropertyChanged (Count, Item[], Keys, Values)
    /// on every change, for bindings over keyed collections.
    /// </summary>
    public class ObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>, INotifyCollectionChanged, INotifyPropertyChanged
    {
        private readonly Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public TValue this[TKey key]
        {
            get => this.items[key];
            set
            {
                bool replace = this.items.TryGetValue(key, out TValue oldValue);
                this.items[key] = value;
                this.OnChanged(replace
                    ? new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, new KeyValuePair<TKey, TValue>(key, value), new KeyValuePair<TKey, TValue>(key, oldValue))
                    : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
            }
        }

        public ICollection<TKey> Keys => this.items.Keys;

        public ICollection<TValue> Values => this.items.Values;

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => this.items.Keys;

        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => this.items.Values;

        public int Count => this.items.Count;

        public bool IsReadOnly => false;

        public void Add(TKey key, TValue value)
        {
            this.items.Add(key, value);
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new KeyValuePair<TKey, TValue>(key, value)));
        }

        public void Add(KeyValuePair<TKey, TValue> item) => this.Add(item.Key, item.Value);

        public bool Remove(TKey key)
        {
            bool removed = this.items.TryGetValue(key, out TValue value) && this.items.Remove(key);
            if (removed)
            {
                this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, new KeyValuePair<TKey, TValue>(key, value)));
            }
            return removed;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item) => this.Contains(item) && this.Remove(item.Key);

        public void Clear()
        {
            this.items.Clear();
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool ContainsKey(TKey key) => this.items.ContainsKey(key);

        public bool Contains(KeyValuePair<TKey, TValue> item) => ((ICollection<KeyValuePair<TKey, TValue>>)this.items).Contains(item);

        public bool TryGetValue(TKey key, out TValue value) => this.items.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)this.items).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();

        private void OnChanged(NotifyCollectionChangedEventArgs eventArgs)
        {
            this.CollectionChanged?.Invoke(this, eventArgs);
            foreach (var name in new[] { nameof(this.Count), "Item[]", nameof(this.Keys), nameof(this.Values) })
            {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
