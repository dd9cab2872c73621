/*
 * Wraps a HashSet so that changes made through its mutating members raise CollectionChanged with
 * CollectionChangedEventArgs. Add, Remove and Clear raise an event only when the set actually
 * changed. The ISet operations first work out which items will be added or removed, apply the
 * change, then raise one event for a single item or one list event for several. Queries and
 * enumeration pass straight to the inner set, and handlers see the set after the change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Talmero.Core
{
    public class TalmeroObservableHashSet<T> : ISet<T>, IReadOnlyCollection<T>
    {
        /// <summary>
        /// SetBuffer replaces this wholesale. The ISet methods read its Comparer so their copies of
        /// the input match items the same way the set does.
        /// </summary>
        private HashSet<T> _items;

        public TalmeroObservableHashSet()
        {
            _items = new HashSet<T>();
        }

        public TalmeroObservableHashSet(IEqualityComparer<T> comparer)
        {
            _items = new HashSet<T>(comparer);
        }

        public TalmeroObservableHashSet(IEnumerable<T> collection)
        {
            // Uses the default comparer, and an item repeated in collection is kept once.
            _items = new HashSet<T>(collection);
        }
        
        public TalmeroObservableHashSet(IEnumerable<T> collection, IEqualityComparer<T> comparer)
        {
            _items = new HashSet<T>(collection, comparer);
        }

        public event EventHandler<CollectionChangedEventArgs<T>>? CollectionChanged;

        #region Public Methods
        
        public int Count => _items.Count;
        public bool IsReadOnly => false;
        

        /// <summary>
        /// Adopts the given set itself, including its comparer, not a copy. Raises Reset with no
        /// item data.
        /// </summary>
        public void SetBuffer(HashSet<T> newItems)
        {
            if (newItems == null) throw new ArgumentNullException(nameof(newItems));
            _items = newItems;
            OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Reset)); 
        }
        
        public bool Add(T item)
        {
           // HashSet.Add returns false for an item already present, so a duplicate raises no
           // event.
           if (_items.Add(item))
            {
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, item, -1));
                return true;
           }
           return false;
        }

        /// <summary>
        /// Routes ICollection callers through the same path and discards the bool.
        /// </summary>
        void ICollection<T>.Add(T item) => Add(item);
        
        
        public bool Remove(T item)
        {
            if (_items.Remove(item))
            {
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, item, -1));
                return true;
            }
            return false;
        }

        public void Clear()
        {
            // An empty set raises nothing.
            if (_items.Count > 0)
            {
                _items.Clear();
                OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Clear));
            }
        }

        public bool Contains(T item) => _items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
        
        // ISet specific methods
        public void ExceptWith(IEnumerable<T> other)
        {
            // The input is enumerated once into a copy, and each item is recorded as it is
            // actually removed, so an item repeated in the input is listed only once.
            var otherItems = other.ToList();
            var itemsRemoved = new List<T>();
            foreach(var item in otherItems)
            {
                if(_items.Remove(item))
                {
                   itemsRemoved.Add(item);
                }
            }
            if (itemsRemoved.Count > 0)
            {
                 // Exactly one item uses the single-item constructor; more use the list
                 // constructor with one index argument per item. The other ISet methods follow the
                 // same split.
                 if (itemsRemoved.Count > 1) OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, itemsRemoved, Enumerable.Repeat(-1, itemsRemoved.Count)));
                 else OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, itemsRemoved[0], -1));
            }
        }

        public void IntersectWith(IEnumerable<T> other)
        {
             // The removed items are found with a copy of the input that uses this set's comparer,
             // so the input is enumerated once.
             var otherSet = new HashSet<T>(other, _items.Comparer);
             // The removed items must be computed before IntersectWith runs, since afterwards they
             // are gone. For example, {1,2,3} with other [2,4] records [1,3] and leaves {2}.
             var itemsRemoved = _items.Where(item => !otherSet.Contains(item)).ToList();
            _items.IntersectWith(otherSet);
             if (itemsRemoved.Count > 0)
            {
                 if (itemsRemoved.Count > 1) OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, itemsRemoved, Enumerable.Repeat(-1, itemsRemoved.Count)));
                 else OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, itemsRemoved[0], -1));
            }
        }

        public bool IsProperSubsetOf(IEnumerable<T> other) => _items.IsProperSubsetOf(other);
        public bool IsProperSupersetOf(IEnumerable<T> other) => _items.IsProperSupersetOf(other);
        public bool IsSubsetOf(IEnumerable<T> other) => _items.IsSubsetOf(other);
        public bool IsSupersetOf(IEnumerable<T> other) => _items.IsSupersetOf(other);
        public bool Overlaps(IEnumerable<T> other) => _items.Overlaps(other);
        public bool SetEquals(IEnumerable<T> other) => _items.SetEquals(other);

        public void SymmetricExceptWith(IEnumerable<T> other)
        {
            // Deduplicates the input with this set's comparer so that an item repeated there is
            // classified only once.
            var otherSet = new HashSet<T>(other, _items.Comparer);
            var itemsAdded = new List<T>();
            var itemsRemoved = new List<T>();
            
             // Each distinct input item already in the set will be removed, and every other one
             // added. For example, {1,2} with [2,3,3] gives added [3], removed [2] and final
             // {1,3}.
             foreach(var item in otherSet)
             {
                 if(_items.Contains(item)) itemsRemoved.Add(item);
                 else itemsAdded.Add(item);
             }
             
             // The deduplicated copy is passed here, so the final contents match the notices.
             _items.SymmetricExceptWith(otherSet);

             // The Add event is raised before the Remove event.
             if (itemsAdded.Count > 0)
             {
                 if(itemsAdded.Count > 1) OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, itemsAdded, Enumerable.Repeat(-1, itemsAdded.Count)));
                 else OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, itemsAdded[0], -1));
             }
              if (itemsRemoved.Count > 0)
            {
                 if (itemsRemoved.Count > 1) OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, itemsRemoved, Enumerable.Repeat(-1, itemsRemoved.Count)));
                 else OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Remove, itemsRemoved[0], -1));
             }
        }

        
        public void UnionWith(IEnumerable<T> other)
        {
             var itemsAdded = new List<T>();
             // Each new item is recorded once, as it is actually added; the input is enumerated
             // once into a copy.
             var otherItems = other.ToList();
             foreach(var item in otherItems)
             {
                 // HashSet.Add returns false for items already present, so they are not listed.
                 if(_items.Add(item)) itemsAdded.Add(item);
             }
             
             if (itemsAdded.Count > 0)
             {
                 if(itemsAdded.Count > 1) OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, itemsAdded, Enumerable.Repeat(-1, itemsAdded.Count)));
                 else OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.Add, itemsAdded[0], -1));
             }
        }

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        

        #endregion

        #region Event Methods

        protected virtual void OnCollectionChanged(CollectionChangedEventArgs<T> args)
        {
            CollectionChanged?.Invoke(this, args);
        }
        
        public void NotifyItemChanged(T item, string propertyName)
        {
            // Announces a change inside an element that the set cannot see itself. An item not in
            // the set is ignored with no event.
            if (_items.Contains(item)) 
            {
                 OnCollectionChanged(new CollectionChangedEventArgs<T>(CollectionChangeType.ItemChanged, item, -1, propertyName));
            }
        }

        #endregion
    }
} 
