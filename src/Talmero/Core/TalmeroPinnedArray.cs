/*
 * Pins managed memory of unmanaged elements with a GCHandle, so its address stays fixed until
 * Dispose, and exposes that address as a TalmeroNativeArrayWrapper<T>. Arrays are pinned in place.
 * For List<T> and TalmeroObservableList<T>, the backing array is pinned and Count is used as the
 * length. Any other sequence is first copied into a new array. Writes through the wrapper
 * therefore reach the caller's array or list in every case except the copied one, and Dispose only
 * releases the pin.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Talmero.Core
{
    public struct TalmeroPinnedArray<T> : IDisposable where T : unmanaged
    {
        /// <summary>
        /// A default value has an unallocated handle, so ToWrapper and GetIntPtr throw
        /// ObjectDisposedException on it.
        /// </summary>
        GCHandle _handle;
        int _length;

        public int Length => _length;

        public TalmeroPinnedArray(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
            {
                throw new ArgumentNullException(nameof(enumerable));
            }

            // The type tests run from the cheapest case down, and each branch returns after
            // pinning, so exactly one handle is allocated.
            T[] array = enumerable as T[];
            if (array != null)
            {
                // === A. T[] 타입인 경우 (가장 빠른 경로) === //
                _handle = GCHandle.Alloc(array, GCHandleType.Pinned);
                _length = array.Length;
                return;
            }

            List<T> list = enumerable as List<T>;
            if (list != null)
            {
                // === B. List<T> 타입인 경우 (최적화 시도) === //
                T[] untrustedArray = TalmeroNativeArrayHelper.ExtractArrayFromList(list);
                if (untrustedArray == null)
                {
                    throw new ArgumentException("Failed to extract array from list.", nameof(enumerable));
                }

                // Length comes from Count, not from the extracted array, whose size is the
                // capacity: a list of 5 items in an 8-slot array pins all 8 slots but reports 5.
                int length = TalmeroNativeArrayHelper.SafeLength(list);

                // The list's own storage is pinned; if the list later grows past its capacity it
                // moves to a new array, and this pin keeps pointing at the old one.
                _handle = GCHandle.Alloc(untrustedArray, GCHandleType.Pinned);
                _length = length;
                return;
            }

            TalmeroObservableList<T> observableList = enumerable as TalmeroObservableList<T>;
            if (observableList != null)
            {
                // === C. TalmeroObservableList<T> 타입인 경우 (최적화 시도) === //
                T[] untrustedArray = TalmeroNativeArrayHelper.ExtractArrayFromList(observableList);
                if (untrustedArray == null)
                {
                    throw new ArgumentException("Failed to extract array from list.", nameof(enumerable));
                }

                // Uses the same Count-based length as the List<T> branch, read through IList<T>.
                int length = TalmeroNativeArrayHelper.SafeLength(observableList);

                _handle = GCHandle.Alloc(untrustedArray, GCHandleType.Pinned);
                _length = length;
                return;
            }

            // === D. 그 외 IEnumerable<T> 타입인 경우 (LINQ 사용) === //
            var linqArray = enumerable.ToArray();
            _handle = GCHandle.Alloc(linqArray, GCHandleType.Pinned);
            _length = linqArray.Length;
        }

        public TalmeroPinnedArray(T[] array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            // Pins the caller's array itself, so writes through the address change that array.
            _handle = GCHandle.Alloc(array, GCHandleType.Pinned);
            _length = array.Length;
        }

        public TalmeroPinnedArray(List<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            T[] trustedArray = TalmeroNativeArrayHelper.ExtractArrayFromList(list);  //<- private field를 억지로 꺼냄.
            if (trustedArray == null) //<- 실질적으로 리스트가 owning한 배열이 null이길 기대할 수 있는 상황은 없음. 디버깅용
            {
                throw new ArgumentException("Failed to extract array from list.", nameof(list));
            }

            int length = TalmeroNativeArrayHelper.SafeLength(list);

            _handle = GCHandle.Alloc(trustedArray, GCHandleType.Pinned);
            _length = length;
        }
        public TalmeroPinnedArray(TalmeroObservableList<T> list)
        {
            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            T[] trustedArray = TalmeroNativeArrayHelper.ExtractArrayFromList(list); //<- private field를 억지로 꺼냄.
            if (trustedArray == null) //<- 실질적으로 리스트가 owning한 배열이 null이길 기대할 수 있는 상황은 없음. 디버깅용
            {
                throw new ArgumentException("Failed to extract array from list.", nameof(list));
            }

            int length = TalmeroNativeArrayHelper.SafeLength(list);

            _handle = GCHandle.Alloc(trustedArray, GCHandleType.Pinned);
            _length = length;
        }

        public TalmeroNativeArrayWrapper<T> ToWrapper()
        {
            // Unlike ToWrapper<U>, this throws when nothing is pinned.
            if (_handle.IsAllocated == false)
            {
                throw new ObjectDisposedException("PinnedArray");
            }
            return new TalmeroNativeArrayWrapper<T>(GetIntPtr(), _length);
        }

        unsafe public TalmeroNativeArrayWrapper<U> ToWrapper<U>() where U : unmanaged
        {
            // For example, 4 ints are 16 bytes and give 8 shorts or 2 longs, while 3 ints (12
            // bytes) cannot become longs and throw.
            long totalBytes = (long)_length * sizeof(T);
            long newTypeSize = sizeof(U);
            if (newTypeSize <= 0)
            {
                throw new ArgumentOutOfRangeException("newSizeOf", "Size of U must be greater than zero.");
            }
            if (totalBytes % newTypeSize != 0)
            {
                throw new InvalidOperationException($"Cannot reinterpret buffer of size {totalBytes} bytes to type of size {newTypeSize}.");
            }

            int newSize = (int)(totalBytes / newTypeSize);
            // When nothing is pinned, the wrapper gets a zero address with the computed length,
            // which it reports as Invalid, instead of throwing.
            nint address = _handle.IsAllocated ? _handle.AddrOfPinnedObject() : nint.Zero;
            return new TalmeroNativeArrayWrapper<U>(address, newSize);
        }

        public nint GetIntPtr()
        {
            if (_handle.IsAllocated == false)
            {
                throw new ObjectDisposedException("PinnedArray");
            }
            return _handle.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            // Free clears this instance's handle, so a second Dispose on the same value does
            // nothing; _length is kept.
            if (_handle.IsAllocated)
            {
                _handle.Free();
            }
        }

        /// <summary>
        /// The conversion calls ToWrapper, so converting an unpinned value throws
        /// ObjectDisposedException.
        /// </summary>
        public static implicit operator TalmeroNativeArrayWrapper<T>(TalmeroPinnedArray<T> pinnedArray) => pinnedArray.ToWrapper();
    }
}
