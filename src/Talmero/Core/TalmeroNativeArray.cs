/*
 * Owns an unmanaged block obtained through TalmeroNativeArrayHelper.Allocate and frees it through
 * Deallocate. Element access is bounds-checked and refused once the handle is null. A
 * default-valued instance has a null handle and zero length, so it reads as Invalid and Empty.
 * Reinterpret and ToWrapper give views onto the same block without copying, while ToArray and
 * enumeration copy the elements out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// Fixed-length array of unmanaged T in memory from the allocator set on
    /// TalmeroNativeArrayHelper; Dispose must be called, and since this is a struct, copies share
    /// the same block.
    /// </summary>
    public struct TalmeroNativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<TalmeroNativeArray<T>> where T : unmanaged
    {
        unsafe private T* _handle;
        int _length;
        /// <summary>
        /// Set at construction and changed only by Reinterpret, so ByteSize and any later
        /// reinterpretation use the element size of the current view.
        /// </summary>
        int _sizeof;

        unsafe public TalmeroNativeArray(int length)
        {
            // A constructed array always has at least one element; zero or negative lengths throw
            // before anything is allocated.
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than zero.");
            }

            _sizeof = sizeof(T);
            _handle = (T*)TalmeroNativeArrayHelper.Allocate(length, _sizeof);
            _length = length;
        }

        unsafe public T this[int index]
        {
            get
            {
                // The unsigned cast folds the negative test into one comparison: -1 becomes
                // 4294967295, which is never below a length. After Dispose the length is 0, so
                // this check fires before the disposed check.
                if (((uint)index >= (uint)_length))
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                if (Disposed())
                {
                    throw new ObjectDisposedException(nameof(TalmeroNativeArray<T>));
                }

                return _handle[index];
            }
            set
            {
                if (((uint)index >= (uint)_length))
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                if (Disposed())
                {
                    throw new ObjectDisposedException(nameof(TalmeroNativeArray<T>));
                }

                _handle[index] = value;
            }
        }
        public int Length => _length;

        unsafe public T* Handle => _handle;

        unsafe public nint HandlePtr => (nint)_handle;

        unsafe public bool Valid => _handle != null;

        unsafe public bool Invalid => _handle == null;


        public long ByteSize => _length * _sizeof;

        public bool Empty => _length <= 0;

        unsafe public TalmeroNativeArray<U> Reinterpret<U>() where U : unmanaged
        {
            // The byte count is computed in long. For example, 10 ints are 40 bytes, which gives
            // 20 shorts or 5 longs, while 3 ints (12 bytes) cannot become longs and throw.
            long totalBytes = (long)_length * _sizeof;
            int newTypeSize = sizeof(U);

            if (totalBytes % newTypeSize != 0)
            {
                throw new InvalidOperationException($"Cannot reinterpret buffer of size {totalBytes} bytes to type of size {newTypeSize}.");
            }

            int newSize = (int)(totalBytes / newTypeSize);
            // The result shares this block, so only one of the two may be disposed.
            return new TalmeroNativeArray<U>
            {
                _handle = (U*)_handle,
                _length = newSize,
                _sizeof = newTypeSize
            };
        }

        unsafe public TalmeroNativeArrayWrapper<T> ToWrapper()
        {
            if (Disposed())
            {
                // A disposed array yields a wrapper with a zero address and length 0, which
                // reports Invalid and Empty.
                return new TalmeroNativeArrayWrapper<T>(nint.Zero, 0);
            }

            return new TalmeroNativeArrayWrapper<T>(_handle, _length);
        }

        /// <summary>
        /// Copies the elements into a managed array; a disposed array gives an empty one.
        /// </summary>
        public T[] ToArray() => ToWrapper().ToArray();

        //nullcheck
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe private bool Disposed() => _handle == null;

        unsafe public void Dispose()
        {
            if (Disposed())
            {
                return;
            }

            TalmeroNativeArrayHelper.Deallocate(_handle);
            // Only this instance's fields are reset; other copies of the struct keep the old
            // pointer.
            _handle = null;
            _length = 0;
        }


        unsafe public bool Equals(TalmeroNativeArray<T> other)
        {
            // A disposed array equals nothing, itself included. Otherwise equality means the same
            // pointer and the same length, not equal contents.
            if (Disposed())
            {
                return false;
            }

            return (other._length == _length) && (other._handle == _handle);
        }


        public IEnumerator<T> GetEnumerator()
        {
            // This check runs on the first MoveNext, because iterator bodies start lazily; each
            // element then goes through the checked indexer.
            if (Disposed())
            {
                yield break;
            }
            for (int i = 0; i < _length; i++)
            {
                yield return this[i];
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
