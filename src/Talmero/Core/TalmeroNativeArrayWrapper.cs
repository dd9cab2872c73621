/*
 * Views a block of T through a raw pointer and a length without owning it, so it has no Dispose
 * and nothing is freed through it. Indexing checks bounds only. Validity depends on the pointer
 * and on _sizeof, which both constructors set, so only a default-valued wrapper has _sizeof 0.
 */
using System;
using System.Runtime.CompilerServices;

namespace Talmero.Core
{
    unsafe public readonly struct TalmeroNativeArrayWrapper<T> where T : unmanaged
    {
        readonly private T* _handle;
        readonly private int _length;
        readonly private int _sizeof;

        public int Length => _length;
        public T* Handle => _handle;
        public nint HandlePtr => (nint)_handle;
        public bool Valid => _handle != null && _sizeof != 0;
        public bool Invalid => _handle == null || _sizeof == 0;
        public bool Empty => _length <= 0;


        public T this[int index]
        {
            get
            {
                if (((uint)index >= (uint)_length))
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                return _handle[index];
            }
            set
            {
                if (((uint)index >= (uint)_length))
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                _handle[index] = value;
            }
        }

        public TalmeroNativeArrayWrapper(nint handle, int length)
        {
            _handle = (T*)handle;
            _length = length;
            _sizeof = sizeof(T);

            // The check runs after the fields are set, but a constructor that throws yields no
            // value, so a wrapper never holds a negative length.
            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than or equal to zero.");
            }
        }

        public TalmeroNativeArrayWrapper(T* handle, int length)
        {
            _handle = handle;
            _length = length;
            _sizeof = sizeof(T);

            if (length < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(length), "Length must be greater than or equal to zero.");
            }
        }
        /// <summary>
        /// Copies the viewed elements into a managed array; an invalid view gives an empty one.
        /// </summary>
        public T[] ToArray()
        {
            // An invalid or empty view returns the shared empty array instead of reading through
            // the pointer.
            if (Invalid || _length == 0)
            {
                return Array.Empty<T>();
            }

            // Span copies exactly _length elements into a new managed array.
            return new Span<T>(_handle, _length).ToArray();
        }

        public TalmeroNativeArrayWrapper<U> Reinterpret<U>() where U : unmanaged
        {
            // For example, 6 shorts are 12 bytes and give 3 ints, while 5 shorts (10 bytes) cannot
            // be viewed as ints and throw; the result keeps the same address.
            long totalBytes = (long)_length * _sizeof;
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
            return new TalmeroNativeArrayWrapper<U>((nint)_handle, newSize);
        }
    }
}
