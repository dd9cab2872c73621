/*
 * Holds a natively allocated block of TalmeroNativeArray<T> headers, one per row, and each header
 * owns its own element block, so rows may differ in length. Construction allocates the header
 * block first and then each row. Dispose frees every row before freeing the header block that
 * stores their pointers. Indexing returns a copy of a row header: the row data is shared, but the
 * header fields are not. ToArray copies the rows into managed jagged arrays, and ToWrapper exposes
 * the header block's address.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    /// <summary>
    /// Jagged array: a native block of TalmeroNativeArray&lt;T&gt; headers, each owning its own row
    /// block.
    /// </summary>
    public struct TalmeroNativeArray2D<T> : IDisposable, IEnumerable<TalmeroNativeArray<T>>, IEquatable<TalmeroNativeArray2D<T>> where T : unmanaged
    {
        private unsafe TalmeroNativeArray<T>* _handle;
        private int _length;

        unsafe public TalmeroNativeArray2D(int length)
        {
            if (length <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than zero.");
            }

            // The block is sized for whole row headers, each holding a pointer and two ints, not
            // for T elements.
            _handle = (TalmeroNativeArray<T>*)TalmeroNativeArrayHelper.Allocate(length, sizeof(TalmeroNativeArray<T>));
            _length = length;

            for (int i = 0; i < length; i++)
            {
                // Every row gets the outer length too, so new TalmeroNativeArray2D(3) is a 3 by 3
                // array.
                _handle[i] = new TalmeroNativeArray<T>(_length);
            }
        }

        unsafe public TalmeroNativeArray2D(IEnumerable<int> arrayLengths)
        {
            if (arrayLengths == null)
            {
                throw new ArgumentNullException(nameof(arrayLengths));
            }
            // Copying into a list enumerates the input once and gives the row count before
            // allocation; any row length of zero or less makes that row's constructor throw.
            List<int> lengths = new(arrayLengths);

            if (lengths.Count == 0)
            {
                throw new ArgumentException("Array length must be greater than zero.", nameof(arrayLengths));
            }

            _handle = (TalmeroNativeArray<T>*)TalmeroNativeArrayHelper.Allocate(lengths.Count, sizeof(TalmeroNativeArray<T>));
            _length = lengths.Count;

            for (int i = 0; i < lengths.Count; i++)
            {
                _handle[i] = new TalmeroNativeArray<T>(lengths[i]);
            }
        }

        unsafe public TalmeroNativeArray<T> this[int index]
        {
            get
            {
                if (((uint)index >= (uint)_length))
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }

                if (Disposed())
                {
                    throw new ObjectDisposedException(nameof(TalmeroNativeArray2D<T>));
                }

                // Returns a copy of the header: element writes through it reach the shared row
                // block, but disposing the copy does not null the header stored here.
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
                    throw new ObjectDisposedException(nameof(TalmeroNativeArray2D<T>));
                }

                // Overwrites the header without disposing the row it replaces, so that row must be
                // disposed by whoever still holds it.
                _handle[index] = value;
            }
        }

        public int Length => _length;
        unsafe public TalmeroNativeArray<T>* Handle => _handle;

        unsafe public nint HandlePtr => (nint)_handle;

        unsafe public bool Valid => _handle != null;

        unsafe public bool Invalid => _handle == null;

        public bool Empty => _length <= 0;


        /// <summary>
        /// Casts only the header pointer, so each row keeps T's length and element size under the
        /// new type; a U of another size is refused, since the rows would be read past their end
        /// or short of it. ToArray&lt;U&gt; reinterprets each row for any size.
        /// </summary>
        unsafe public TalmeroNativeArray2D<U> Reinterpret<U>() where U : unmanaged
        {
            if (sizeof(U) != sizeof(T))
            {
                throw new InvalidOperationException($"Cannot reinterpret rows of {sizeof(T)}-byte elements as {sizeof(U)}-byte elements.");
            }

            return new TalmeroNativeArray2D<U>()
            {
                _handle = (TalmeroNativeArray<U>*)_handle,
                _length = _length
            };
        }

        unsafe public T[][] ToArray()
        {
            // A disposed array gives an empty outer array rather than throwing.
            if (Disposed() || _length == 0)
            {
                return Array.Empty<T[]>();
            }

            T[][] arrays = new T[_length][];
            for (int i = 0; i < _length; i++)
            {
                // Each row is copied through its own ToArray, so every inner array keeps that
                // row's length.
                arrays[i] = _handle[i].ToArray();
            }
            return arrays;
        }

        unsafe public U[][] ToArray<U>() where U : unmanaged
        {
            if (Disposed() || _length == 0)
            {
                return Array.Empty<U[]>();
            }

            U[][] arrays = new U[_length][];
            for (int i = 0; i < _length; i++)
            {
                // Each row is reinterpreted on its own and must hold a whole number of U: a row of
                // 4 ints gives 2 longs, while a row of 3 ints (12 bytes) read as long throws.
                arrays[i] = _handle[i].Reinterpret<U>().ToArray();
            }
            return arrays;
        }

        unsafe public TalmeroNativeArrayWrapper2D<T> ToWrapper()
        {
            if (Disposed())
            {
                return new TalmeroNativeArrayWrapper2D<T>(nint.Zero, 0);
            }

            // The address is that of the header block, so a reader finds TalmeroNativeArray<T>
            // structs there, not bare row pointers.
            return new TalmeroNativeArrayWrapper2D<T>((nint)_handle, _length);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe private bool Disposed() => _handle == null;

        unsafe public void Dispose()
        {
            if (Disposed())
            {
                return;
            }

            // Rows go first because their pointers live inside the header block, which cannot be
            // read once it is freed.
            for (int i = 0; i < _length; i++)
            {
                _handle[i].Dispose();
            }

            TalmeroNativeArrayHelper.Deallocate(_handle);
            _handle = null;
            _length = 0;
        }

        unsafe public bool Equals(TalmeroNativeArray2D<T> other)
        {
            // Both sides must be live, and only the header pointer and length are compared, so two
            // arrays with equal contents in different blocks are unequal.
            if (Disposed() || other.Disposed())
            {
                return false;
            }

            if (other._length != _length)
            {
                return false;
            }

            return other._handle == _handle;
        }

        public IEnumerator<TalmeroNativeArray<T>> GetEnumerator()
        {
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
