/*
 * Pins each row of a jagged source separately through TalmeroPinnedArray<T> and records every
 * row's address in a pinned nint table. ToWrapper hands out the table's address together with the
 * row count. Row lengths are not stored in the table, so the wrapper carries only the outer count.
 * Dispose releases the table's pin and then every row's pin, after which Length reads -1.
 */
using System.Runtime.InteropServices;
using System;
using System.Collections.Generic;

//thin wrapper for pinned native array

namespace Talmero.Core
{
    public struct TalmeroPinnedArray2D<T> : IDisposable where T : unmanaged
    {
        TalmeroPinnedArray<T>[] _pinnedArray;
        nint[] _ptrArray;
        GCHandle _ptrArrayHandle;
        int _length;

        public int Length => _length;

        /// <summary>
        /// construct pinned 2d array 안의 각 array의 논리/물리 메모리는 동일. 
        /// </summary>
        public TalmeroPinnedArray2D(T[][] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (array.Length == 0)
            {
                throw new ArgumentException("Array length must be greater than zero.", nameof(array));
            }
            _pinnedArray = new TalmeroPinnedArray<T>[array.Length];
            _ptrArray = new nint[array.Length];
            _length = array.Length;
            // The table is pinned before it is filled; pinning fixes its address without blocking
            // writes, so the loop can still store row addresses into it.
            _ptrArrayHandle = GCHandle.Alloc(_ptrArray, GCHandleType.Pinned);
            for (int i = 0; i < _length; i++)
            {
                // A null row makes the row constructor throw ArgumentNullException.
                _pinnedArray[i] = new TalmeroPinnedArray<T>(array[i]);
                _ptrArray[i] = _pinnedArray[i].GetIntPtr();
            }
        }


        public TalmeroPinnedArray2D(List<T>[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (array.Length == 0)
            {
                throw new ArgumentException("Array length must be greater than zero.", nameof(array));
            }
            _pinnedArray = new TalmeroPinnedArray<T>[array.Length];
            _ptrArray = new nint[array.Length];
            _length = array.Length;
            _ptrArrayHandle = GCHandle.Alloc(_ptrArray, GCHandleType.Pinned);
            for (int i = 0; i < _length; i++)
            {
                // Each List<T> row goes through the List<T> constructor, so its address points at
                // list storage whose capacity may exceed Count.
                _pinnedArray[i] = new TalmeroPinnedArray<T>(array[i]);
                _ptrArray[i] = _pinnedArray[i].GetIntPtr();
            }
        }

        public TalmeroPinnedArray2D(List<T[]> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }
            if (list.Count == 0)
            {
                throw new ArgumentException("Array length must be greater than zero.", nameof(list));
            }
            _pinnedArray = new TalmeroPinnedArray<T>[list.Count];
            _ptrArray = new nint[list.Count];
            _length = list.Count;
            _ptrArrayHandle = GCHandle.Alloc(_ptrArray, GCHandleType.Pinned);
            for (int i = 0; i < _length; i++)
            {
                // list[i] is a T[], so the array constructor pins each row in place.
                _pinnedArray[i] = new TalmeroPinnedArray<T>(list[i]);
                _ptrArray[i] = _pinnedArray[i].GetIntPtr();
            }
        }


        public TalmeroNativeArrayWrapper2D<T> ToWrapper()
        {
            if (_ptrArrayHandle.IsAllocated == false || _ptrArray == null)
            {
                throw new ObjectDisposedException("PinnedArray2D");
            }
            // Hands out the table's address: a reader finds one nint per row there, each the start
            // of that row's pinned elements.
            return new TalmeroNativeArrayWrapper2D<T>(_ptrArrayHandle.AddrOfPinnedObject(), _length);
        }

        public void Dispose()
        {
            // Testing _ptrArray as well catches a default value and a second Dispose, since both
            // find it null.
            if (_ptrArrayHandle.IsAllocated == false || _ptrArray == null)
            {
                //이중 할당 해제는 무시
                return;
            }

            _ptrArrayHandle.Free();
            _ptrArray = null;
            // foreach yields copies of each row struct, and Dispose on a copy still frees the
            // GCHandle that the copy shares with the stored row.
            foreach (var pinned in _pinnedArray)
            {
                pinned.Dispose();
            }
            _pinnedArray = null;
            // Length reads -1 after Dispose.
            _length = -1;
        }

        /// <summary>
        /// Converting after Dispose throws ObjectDisposedException through ToWrapper.
        /// </summary>
        public static implicit operator TalmeroNativeArrayWrapper2D<T>(TalmeroPinnedArray2D<T> pinnedArray) => pinnedArray.ToWrapper();
    }
}
