/*
 * Carries the details of a list change to event subscribers: the kind of change, the items added
 * and removed, the positions touched and, for property changes, the property name. Each
 * constructor fills the lists that suit its change kind and uses empty lists, not null, for the
 * side it does not use, except the property constructor.
 */
using System;
using System.Collections.Generic;

namespace Talmero.Core
{

    public class CollectionChangedEventArgs<T> : EventArgs
    {
        public CollectionChangeType Action { get; }
        public IReadOnlyList<T> NewItems { get; }
        public IReadOnlyList<T> OldItems { get; }
        public IReadOnlyList<int> Indices { get; }

        // Manage에서 사용하는 단일 변경용 생성자
        public CollectionChangedEventArgs(CollectionChangeType action, T item, int index)
        {
            Action = action;
            // With Remove the item goes only into OldItems; any other action, including Replace or
            // Property, puts it in NewItems and leaves OldItems empty.
            NewItems = action == CollectionChangeType.Remove ? new List<T>() : new List<T> { item };
            OldItems = action == CollectionChangeType.Remove ? new List<T> { item } : new List<T>();
            Indices = new List<int> { index };
            PropertyName = null;
        }

        // Replace 관련 생성자
        public CollectionChangedEventArgs(CollectionChangeType action, T newItem, T oldItem, int index)
        {
            Action = action;
            NewItems = new List<T> { newItem };
            OldItems = new List<T> { oldItem };
            Indices = new List<int> { index };
            PropertyName = null;
        }

        /// <summary>
        /// Items and indices are copied as given and their lengths are not compared, so they pair
        /// up only if the caller keeps them in step.
        /// </summary>
        public CollectionChangedEventArgs(CollectionChangeType action, IEnumerable<T> items, IEnumerable<int> indices)
        {
            Action = action;
            if (action == CollectionChangeType.Remove)
            {
                NewItems = new List<T>();
                OldItems = new List<T>(items);
            }
            else
            {
                NewItems = new List<T>(items);
                OldItems = new List<T>();
            }
            Indices = new List<int>(indices);
            PropertyName = null;
        }

        public CollectionChangedEventArgs(CollectionChangeType action)
        {
            Action = action;
            NewItems = new List<T>();
            OldItems = new List<T>();
            Indices = new List<int>();
            PropertyName = null;
        }

        // 속성 변경
        public CollectionChangedEventArgs(CollectionChangeType action, T item, int index, string propertyName)
        {
            // OldItems is not assigned here, so it stays null for this constructor rather than
            // being an empty list.
            Action = action;
            NewItems = new List<T> { item };
            Indices = new List<int> { index };
            PropertyName = propertyName;
        }

        // 속성 변경 시 어떤 이름의 속성이 변경되었는지 저장
        public string PropertyName { get; }
    }

    public enum CollectionChangeType { Add, Remove, Replace, Reset, Property, ItemChanged, Clear }
}
