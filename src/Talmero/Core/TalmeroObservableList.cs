/*
 * List<T> wrapper in which each mutating method changes the inner list first and then raises
 * CollectionChanged, describing the change as Add, Remove, Replace, Clear, or Reset when the order
 * or the whole buffer changes. Reads, searches and enumeration go straight to the inner list and
 * raise nothing. The NotifyItem methods let callers raise ItemChanged themselves when an element's
 * own state changes in place.
 */
using System.Collections;
using System.Collections.Generic;

namespace Talmero.Core
{
    /// <summary>
    /// <see cref="List{T}"/> wrapper that raises <see cref="CollectionChanged"/> on every change.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class TalmeroObservableList<T> : IList<T>, IReadOnlyList<T>
    {
        /// <summary>
        /// Replaced wholesale by SetBuffer, so it is not readonly. Every other member works on
        /// whichever list is current.
        /// </summary>
        private List<T> _items;
        public TalmeroObservableList()
        {
            _items = new List<T>();
        }
        public TalmeroObservableList(IEnumerable<T> collection)
        {
            _items = new List<T>(collection);
        }
        public TalmeroObservableList(int capacity)
        {
            _items = new List<T>(capacity);
        }

        public event System.EventHandler<CollectionChangedEventArgs<T>> CollectionChanged;

        /// <summary>
        /// Drops every subscriber at once, including ones the caller did not add itself.
        /// </summary>
        public void RemoveAllEvents()
        {
            CollectionChanged = null;
        }

        private void InvokeEvent(CollectionChangedEventArgs<T> e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        private void OnCollectionChanged(CollectionChangedEventArgs<T> e)
        {
            InvokeEvent(e);
        }
        /// <summary>
        /// Throws for an index outside 0..Count-1 before raising anything. The event carries the
        /// item currently at that index.
        /// </summary>
        public void NotifyItemChanged(int index, string propertyName = null)
        {
            if (index < 0 || index >= _items.Count)
                throw new System.ArgumentOutOfRangeException(nameof(index));

            var item = _items[index];
            OnCollectionChanged(new CollectionChangedEventArgs<T>(
                CollectionChangeType.ItemChanged,
                item,
                index,
                propertyName));
        }
        public void NotifyItemChanged(T item, string propertyName = null)
        {
            // Uses the first equal element found by IndexOf. An item that is not present raises
            // nothing and does not throw.
            var index = _items.IndexOf(item);
            if (index >= 0)
            {
                OnCollectionChanged(new CollectionChangedEventArgs<T>(
                    CollectionChangeType.ItemChanged,
                    item,
                    index,
                    propertyName));
            }
        }
        public void NotifyItemsChanged(System.Predicate<T> predicate, string propertyName = null)
        {
            if (predicate == null) throw new System.ArgumentNullException(nameof(predicate));
            // Raises a separate ItemChanged event for each match, in ascending index order, rather
            // than one grouped event.
            for (int i = 0; i < _items.Count; i++)
            {
                if (predicate(_items[i]))
                {
                    OnCollectionChanged(new CollectionChangedEventArgs<T>(
                        CollectionChangeType.ItemChanged,
                        _items[i],
                        i,
                        propertyName));
                }
            }
        }

        public T this[int index]
        {
            get => _items[index];
            set
            {
                var oldItem = _items[index];
                _items[index] = value;

                // Replace passes the new value first and the old item second, unlike the
                // item-then-index order of the other constructors. The event fires even when value
                // equals the old item.
                OnCollectionChanged(new CollectionChangedEventArgs<T>(
                    CollectionChangeType.Replace,
                    value,
                    oldItem,
                    index));
            }
        }

        public int Count => _items.Count;
        public bool IsReadOnly => false;


        #region Core core methods
        public void Add(T item)
        {
            // The index is taken before adding, so it equals the new item's position. For example,
            // adding to a list of 3 reports index 3.
            int insertIndex = _items.Count;
            _items.Add(item);
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, item, insertIndex));
        }
        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, item, index));
        }
        /// <summary>
        /// Removes only the first equal element. When none matches, it returns false and raises no
        /// event.
        /// </summary>
        public bool Remove(T item)
        {
            int index = _items.IndexOf(item);
            if (index >= 0)
            {
                _items.RemoveAt(index);
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, item, index));
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            var removedItem = _items[index];
            _items.RemoveAt(index);
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, removedItem, index));
        }

        /// <summary>
        /// Raises Clear even when the list was already empty.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Clear));
        }

        public bool Contains(T item) => _items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);

        public int IndexOf(T item) => _items.IndexOf(item);

        /// <summary>
        /// Enumerates the inner list directly, so changing the list through this wrapper during a
        /// foreach throws InvalidOperationException from List&lt;T&gt;.
        /// </summary>
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        #endregion


        #region Methods : Advanced methods

        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null) return;
            int startIndex = _items.Count;
            // The collection is copied first, so a lazy sequence is enumerated once and the event
            // gets exactly the items that were added. An empty collection still raises an Add
            // event with empty lists.
            var itemsToAdd = new List<T>(collection);
            _items.AddRange(itemsToAdd);

            // Indices run upward from the old Count. For example, adding two items to a list of 5
            // reports indices 5 and 6.
            var indices = new List<int>();
            for (int i = 0; i < itemsToAdd.Count; i++)
                indices.Add(startIndex + i);

            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, itemsToAdd, indices));
        }
        public void RemoveRange(int index, int count)
        {
            if (count <= 0) return;
            var removedItems = new List<T>();
            var removedIndices = new List<int>();

            // This loop stops at the end of the list, but List.RemoveRange below throws if index +
            // count exceeds Count. In that case nothing is removed and no event is raised.
            for (int i = index; i < index + count && i < _items.Count; i++)
            {
                removedItems.Add(_items[i]);
                removedIndices.Add(i);
            }

            // Both lists are reversed together so indices are reported highest first. For example,
            // index 2 with count 3 gives 4, 3, 2, which a listener can apply one by one without
            // shifting those still to come.
            removedIndices.Reverse();
            removedItems.Reverse();

            _items.RemoveRange(index, count);

            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, removedItems, removedIndices));
        }
        public int RemoveAll(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            var removedItems = new List<T>();
            var removedIndices = new List<int>();

            // The predicate runs once here to record matches and again inside List.RemoveAll, so
            // it must give the same answer both times for the event to match what was removed.
            for (int i = 0; i < _items.Count; i++)
            {
                if (match(_items[i]))
                {
                    removedItems.Add(_items[i]);
                    removedIndices.Add(i);
                }
            }

            removedIndices.Reverse();
            removedItems.Reverse();

            int removedCount = _items.RemoveAll(match);
            if(removedCount > 0)
            {
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, removedItems, removedIndices));
            }

            return removedCount; 
        }
        public void Sort()
        {
            // Sorting moves many items at once, so a single Reset is raised instead of per-item
            // events, and listeners must re-read the whole list.
            _items.Sort();
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Reset));
        }
        public void Sort(IComparer<T> comparer)
        {
            _items.Sort(comparer);
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Reset));
        }
        public void Sort(System.Comparison<T> comparison)
        {
            _items.Sort(comparison);
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Reset));
        }
        /// <summary>
        /// The given list is adopted by reference, not copied. Later changes made through the
        /// caller's own reference bypass this wrapper and raise no events.
        /// </summary>
        public void SetBuffer(List<T> list)
        {
            if (list == null) throw new System.ArgumentNullException(nameof(list));
            _items = list;
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Reset));
        }
        public void Reverse()
        {
            _items.Reverse();
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Reset));
        }
        #endregion

        #region Methods : Search
        public T Find(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            for (int i = 0; i < _items.Count; i++)
            {
                if (match(_items[i]))
                    return _items[i];
            }
            // default(T) is returned both when nothing matches and when the matching element
            // itself is default, so FindIndex is needed to tell the two cases apart.
            return default(T);
        }
        public List<T> FindAll(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            List<T> results = new List<T>();
            for (int i = 0; i < _items.Count; i++)
            {
                if (match(_items[i]))
                    results.Add(_items[i]);
            }
            return results;
        }
        public int FindIndex(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            for (int i = 0; i < _items.Count; i++)
            {
                if (match(_items[i]))
                    return i;
            }
            return -1;
        }
        /// <summary>
        /// The range overloads delegate to List&lt;T&gt;, which throws ArgumentOutOfRangeException
        /// for a start or count outside the list.
        /// </summary>
        public int FindIndex(int startIndex, System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            return _items.FindIndex(startIndex, match);
        }
        public int FindIndex(int startIndex, int count, System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            return _items.FindIndex(startIndex, count, match);
        }
        public T FindLast(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            // Scans from the end, so the match with the highest index is returned.
            for (int i = _items.Count - 1; i >= 0; i--)
            {
                if (match(_items[i]))
                    return _items[i];
            }
            return default(T);
        }
        public int FindLastIndex(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            for (int i = _items.Count - 1; i >= 0; i--)
            {
                if (match(_items[i]))
                    return i;
            }
            return -1;
        }
        public int FindLastIndex(int startIndex, System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            return _items.FindLastIndex(startIndex, match);
        }
        public int FindLastIndex(int startIndex, int count, System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            return _items.FindLastIndex(startIndex, count, match);
        }
        public bool Exists(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            return FindIndex(match) != -1;
        }
        public bool TrueForAll(System.Predicate<T> match)
        {
            if (match == null) throw new System.ArgumentNullException(nameof(match));

            // An empty list returns true, since no element fails the predicate.
            for (int i = 0; i < _items.Count; i++)
            {
                if (!match(_items[i]))
                    return false;
            }
            return true;
        }
        #endregion
    }
}
