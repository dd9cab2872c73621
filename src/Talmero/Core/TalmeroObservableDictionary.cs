/*
 * Wraps a Dictionary so that changes made through the wrapper's mutating members raise
 * CollectionChanged with a DictionaryChangedEventArgs describing the change. The indexer setter,
 * Add and Remove raise one event per entry after the inner dictionary has changed. AddRange,
 * RemoveRange and RemoveAll gather the affected pairs and raise one combined event. Clear and
 * SetBuffer raise events that carry no items. Reads, lookups and the predicate helpers pass
 * straight to the inner dictionary and raise nothing, so handlers see the dictionary already in
 * its new state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Talmero.Core
{
    /// <summary>
    /// Carries one dictionary change: the Action, plus either a single Key with NewValue and
    /// OldValue or a batch in NewItems and OldItems. Each constructor fills both item dictionaries
    /// and uses an empty one for the side that does not apply, so handlers can read them without
    /// null checks.
    /// </summary>
    public class DictionaryChangedEventArgs<TKey, TValue> : EventArgs
    {
        public DictionaryChangeType Action { get; }
        public TKey? Key { get; }
        public TValue? NewValue { get; } // Nullable for Remove/Clear
        public TValue? OldValue { get; } // Nullable for Add/Clear
        public IReadOnlyDictionary<TKey, TValue> NewItems { get; }
        public IReadOnlyDictionary<TKey, TValue> OldItems { get; }
        public string? PropertyName { get; }

        /// <summary>
        /// Single-entry change. Only Remove routes the value to OldValue and OldItems; every other
        /// action fills NewValue and NewItems. The one-entry collection initializer calls
        /// Dictionary.Add, so a null key throws here.
        /// </summary>
        public DictionaryChangedEventArgs(DictionaryChangeType action, TKey? key, TValue? value)
        {
            Action = action;
            Key = key;
            PropertyName = null;

            if (action == DictionaryChangeType.Remove)
            {
                OldValue = value;
                OldItems = new Dictionary<TKey, TValue> { { key, value } };
                NewItems = new Dictionary<TKey, TValue>();
            }
            else // Add
            {
                NewValue = value;
                NewItems = new Dictionary<TKey, TValue> { { key, value } };
                OldItems = new Dictionary<TKey, TValue>();
            }
        }
        
        /// <summary>
        /// Replacement, where Key appears in both item dictionaries. For example, changing "a" from
        /// 1 to 2 through the indexer gives NewItems {a:2} and OldItems {a:1}.
        /// </summary>
        public DictionaryChangedEventArgs(DictionaryChangeType action, TKey key, TValue newValue, TValue? oldValue)
        {
            Action = action;
            Key = key;
            NewValue = newValue;
            OldValue = oldValue;
            PropertyName = null;
            NewItems = new Dictionary<TKey, TValue> { { key, newValue } };
            OldItems = new Dictionary<TKey, TValue> { { key, oldValue! } };
        }

        public DictionaryChangedEventArgs(DictionaryChangeType action, IEnumerable<KeyValuePair<TKey, TValue>> items)
        {
            Action = action;
            PropertyName = null;
            // Copies the batch into a new dictionary, so later edits to the caller's list do not
            // alter the event. A key repeated in items makes this constructor throw.
            var itemsDict = new Dictionary<TKey, TValue>(items);

            if (action == DictionaryChangeType.Remove)
            {
                OldItems = itemsDict;
                NewItems = new Dictionary<TKey, TValue>();
            }
            else // Add
            {
                NewItems = itemsDict;
                OldItems = new Dictionary<TKey, TValue>();
            }
        }
        
        /// <summary>
        /// Carries no per-item data: both item dictionaries are empty and Key, NewValue and
        /// OldValue stay default. Clear and Reset use it, so the arguments alone do not say which
        /// entries changed.
        /// </summary>
        public DictionaryChangedEventArgs(DictionaryChangeType action)
        {
            Action = action;
            PropertyName = null;
            NewItems = new Dictionary<TKey, TValue>();
            OldItems = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// Change inside an existing value. The value appears only on the new side, OldValue stays
        /// default, and PropertyName may be null.
        /// </summary>
        public DictionaryChangedEventArgs(DictionaryChangeType action, TKey key, TValue value, string propertyName)
        {
            Action = action;
            Key = key;
            NewValue = value;
            PropertyName = propertyName;
            NewItems = new Dictionary<TKey, TValue> { { key, value } };
            OldItems = new Dictionary<TKey, TValue>();
        }
    }

    /// <summary>
    /// Keeps its entries in a private Dictionary and forwards reads to it. Each change is applied
    /// first and announced second.
    /// </summary>
    public class TalmeroObservableDictionary<TKey, TValue> : IDictionary<TKey, TValue>, IReadOnlyDictionary<TKey, TValue>
    {
        /// <summary>
        /// Not readonly because SetBuffer swaps in another instance. The comparer chosen at
        /// construction lasts only until that swap.
        /// </summary>
        private Dictionary<TKey, TValue> _dictionary;

        public event EventHandler<DictionaryChangedEventArgs<TKey, TValue>>? CollectionChanged;

        /// <summary>
        /// Drops every subscriber at once. Later changes still run but raise nothing until a
        /// handler is attached again.
        /// </summary>
        public void RemoveAllEvents()
        {
            CollectionChanged = null;
        }

        private void InvokeEvent(DictionaryChangedEventArgs<TKey, TValue> e) => CollectionChanged?.Invoke(this, e);

        /// <summary>
        /// Every mutation routes through here. An override that skips the base call silences all
        /// subscribers.
        /// </summary>
        protected virtual void OnCollectionChanged(DictionaryChangedEventArgs<TKey, TValue> e) => InvokeEvent(e);

        /// <summary>
        /// Announces a change inside a stored value that the dictionary cannot detect itself, such
        /// as a property set on a mutable value. A missing key is ignored with no event, and the
        /// event carries the currently stored value.
        /// </summary>
        public void NotifyValueChanged(TKey key, string? propertyName = null)
        {
            if (_dictionary.TryGetValue(key, out var value))
            {
                OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.ItemChanged, key, value, propertyName));
            }
        }

        #region Constructors

        public TalmeroObservableDictionary()
        {
            _dictionary = new Dictionary<TKey, TValue>();
        }

        public TalmeroObservableDictionary(IEqualityComparer<TKey> comparer)
        {
            _dictionary = new Dictionary<TKey, TValue>(comparer);
        }

        /// <summary>
        /// Copies the entries, so later edits to the source are not observed. The copy uses the
        /// default comparer, not the source's.
        /// </summary>
        public TalmeroObservableDictionary(IDictionary<TKey, TValue> dictionary)
        {
            _dictionary = new Dictionary<TKey, TValue>(dictionary); 
        }

        /// <summary>
        /// A negative capacity makes the inner Dictionary constructor throw.
        /// </summary>
        public TalmeroObservableDictionary(int capacity)
        {
            _dictionary = new Dictionary<TKey, TValue>(capacity);
        }
        #endregion

        #region IDictionary<TKey, TValue> Implementation

        public TValue this[TKey key]
        {
            get => _dictionary[key];
            set
            {
                // Whether the key existed must be read before the write to choose Replace or Add.
                // With {"a":1}, setting "a" to 2 raises Replace with new 2 and old 1, while
                // setting "b" to 3 raises Add.
                bool existed = _dictionary.ContainsKey(key);
                TValue? oldValue = existed ? _dictionary[key] : default;
                _dictionary[key] = value;
                if (existed)
                {
                    OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Replace, key, value, oldValue));
                }
                else
                {
                    OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Add, key, value));
                }
            }
        }

        public ICollection<TKey> Keys => _dictionary.Keys;

        public ICollection<TValue> Values => _dictionary.Values;

        public int Count => _dictionary.Count;

        /// <summary>
        /// Returns the inner dictionary's answer, which is false for Dictionary.
        /// </summary>
        public bool IsReadOnly => ((IDictionary<TKey, TValue>)_dictionary).IsReadOnly;

        IEnumerable<TKey> IReadOnlyDictionary<TKey, TValue>.Keys => _dictionary.Keys;
        IEnumerable<TValue> IReadOnlyDictionary<TKey, TValue>.Values => _dictionary.Values;

        public void Add(TKey key, TValue value)
        {
            // The inner Add throws on a duplicate key before the event line runs, so that case
            // raises nothing.
            _dictionary.Add(key, value);
            OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Add, key, value));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
             Add(item.Key, item.Value);
        }

        public bool Remove(TKey key)
        {
            // The value is fetched first so the Remove event can report what was deleted. A
            // missing key returns false with no event.
            if (_dictionary.TryGetValue(key, out var value))
            {
                _dictionary.Remove(key);
                OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Remove, key, value));
                return true;
            }
            return false;
        }
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
             // Removes only when both key and value match, comparing values with TValue's default
             // comparer. The event then reports item.Value, which equals the stored value under
             // that comparer.
             if (_dictionary.TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value))
             {
                  _dictionary.Remove(item.Key);
                  OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Remove, item.Key, item.Value));
                  return true;
             }
             return false;
        }

        public void Clear()
        {
            // Raises Clear even when the dictionary was already empty, unlike the hash set's
            // Clear.
            _dictionary.Clear();
            OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Clear));
        }

        public bool ContainsKey(TKey key) => _dictionary.ContainsKey(key);

        /// <summary>
        /// Matches the key with the dictionary's comparer, then the value with TValue's default
        /// comparer.
        /// </summary>
        public bool Contains(KeyValuePair<TKey, TValue> item) => _dictionary.TryGetValue(item.Key, out var value) && EqualityComparer<TValue>.Default.Equals(value, item.Value);

        public bool TryGetValue(TKey key, out TValue value) => _dictionary.TryGetValue(key, out value);

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        #endregion

        #region Custom Bulk Methods

        /// <summary>
        /// Adds each pair in order and raises one Add event for the whole batch. A null or empty
        /// input raises nothing, and a key already present makes the inner Add throw.
        /// </summary>
        public void AddRange(IEnumerable<KeyValuePair<TKey, TValue>>? items)
        {
            if (items == null) return;

            var addedItems = new List<KeyValuePair<TKey, TValue>>();
            foreach (var item in items)
            {
                _dictionary.Add(item.Key, item.Value);
                addedItems.Add(item);
            }

            if (addedItems.Count > 0)
            {
                OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Add, addedItems));
            }
        }

        /// <summary>
        /// Removes each key that is present, skips absent ones and raises one Remove event listing
        /// the removed pairs with their old values. For example, keys [a, x, a] on {a:1, b:2}
        /// remove a once and return 1, because the second a is already gone.
        /// </summary>
        public int RemoveRange(IEnumerable<TKey>? keys)
        {
            if (keys == null) return 0;

            var removedItems = new List<KeyValuePair<TKey, TValue>>();
            foreach (var key in keys)
            {
                if (_dictionary.TryGetValue(key, out var value))
                {
                    _dictionary.Remove(key);
                    removedItems.Add(new KeyValuePair<TKey, TValue>(key, value));
                }
            }
            
            if (removedItems.Count > 0)
            {
                OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Remove, removedItems));
            }
            return removedItems.Count;
        }

        public int RemoveAll(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            
            // Matching keys are put into a list first, then removed through RemoveRange, so one
            // Remove event covers them all.
            var keysToRemove = _dictionary.Where(kvp => predicate(kvp)).Select(kvp => kvp.Key).ToList();
            return RemoveRange(keysToRemove);
        }

        /// <summary>
        /// Adopts the given instance itself rather than a copy, so later direct edits to it change
        /// this collection without events. Raises Reset, which carries no items.
        /// </summary>
        public void SetBuffer(Dictionary<TKey, TValue> newDictionary)
        {
             if (newDictionary == null) throw new ArgumentNullException(nameof(newDictionary));
             _dictionary = newDictionary; 
             OnCollectionChanged(new DictionaryChangedEventArgs<TKey, TValue>(DictionaryChangeType.Reset));
        }
        
        /// <summary>
        /// Returns the first matching pair in enumeration order, or a default pair when none
        /// matches. A miss therefore looks the same as a match on a pair equal to default.
        /// </summary>
        public KeyValuePair<TKey, TValue> Find(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
            if (predicate == null) throw new ArgumentNullException(nameof(predicate));
            foreach (var kvp in _dictionary)
            {
                if (predicate(kvp))
                {
                    return kvp;
                }
            }
            return default;
        }

        public Dictionary<TKey, TValue> FindAll(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
             if (predicate == null) throw new ArgumentNullException(nameof(predicate));
             return _dictionary.Where(kvp => predicate(kvp)).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }

        public bool Exists(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
             if (predicate == null) throw new ArgumentNullException(nameof(predicate));
             return _dictionary.Any(kvp => predicate(kvp));
        }

        public bool TrueForAll(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
             if (predicate == null) throw new ArgumentNullException(nameof(predicate));
             return _dictionary.All(kvp => predicate(kvp));
        }

        public TKey? FindKey(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
             var kvp = Find(predicate);
             // A found key equal to default returns default, which is that same value. For int
             // keys, a match on key 0 and no match both return 0.
             return EqualityComparer<TKey>.Default.Equals(kvp.Key, default) ? default : kvp.Key;
        }

        public TValue? FindValue(Predicate<KeyValuePair<TKey, TValue>> predicate)
        {
             // Returns default when nothing matches, the same result as a match whose value is
             // default.
             return Find(predicate).Value;
        }

        #endregion
    }
} 
