// Stand-in for the Unity engine (see README.md): Unity.Collections' NativeArray over unmanaged
// memory that its owner allocates and disposes, and the unsafe pointer helper the code calls.
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    public enum Allocator
    {
        Persistent,
    }

    public enum NativeArrayOptions
    {
        UninitializedMemory,
        ClearMemory,
    }

    /// <summary>
    /// A fixed-length array in unmanaged memory. Copies of the struct share the memory; one of them
    /// disposes it, after which none may be used.
    /// </summary>
    public unsafe struct NativeArray<T> : IDisposable where T : struct
    {
        internal void* _buffer;
        private int _length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length), "Length must be >= 0");
            nuint bytes = (nuint)((long)length * Unsafe.SizeOf<T>());
            // One byte at least, so an empty array is created too.
            _buffer = options == NativeArrayOptions.ClearMemory
                ? NativeMemory.AllocZeroed(Math.Max(bytes, 1))
                : NativeMemory.Alloc(Math.Max(bytes, 1));
            _length = length;
        }

        public bool IsCreated => _buffer != null;

        public int Length => _length;

        public T this[int index]
        {
            get => Unsafe.Read<T>(ElementAt(index));
            set => Unsafe.Write(ElementAt(index), value);
        }

        private void* ElementAt(int index)
        {
            if (_buffer == null) throw new ObjectDisposedException("The NativeArray has been disposed or was never created.");
            if ((uint)index >= (uint)_length) throw new IndexOutOfRangeException($"Index {index} is out of range of '{_length}' Length.");
            return (byte*)_buffer + (long)index * Unsafe.SizeOf<T>();
        }

        public void Dispose()
        {
            if (_buffer == null) throw new ObjectDisposedException("The NativeArray has been disposed or was never created.");
            NativeMemory.Free(_buffer);
            _buffer = null;
            _length = 0;
        }

        /// <summary>
        /// The elements from start, count of them, as values of another type with the same size.
        /// </summary>
        internal TOut[] CopyAs<TOut>(int start, int count) where TOut : struct
        {
            if (Unsafe.SizeOf<TOut>() != Unsafe.SizeOf<T>())
                throw new ArgumentException($"The element type {typeof(T)} does not have the layout of {typeof(TOut)}.");
            if (start < 0 || count < 0 || start + count > _length)
                throw new ArgumentOutOfRangeException(nameof(count), $"Range {start}..{start + count} is out of the array's {_length} elements.");
            var result = new TOut[count];
            for (int i = 0; i < count; i++)
                result[i] = Unsafe.Read<TOut>(ElementAt(start + i));
            return result;
        }
    }
}

namespace Unity.Collections.LowLevel.Unsafe
{
    public static unsafe class NativeArrayUnsafeUtility
    {
        public static void* GetUnsafePtr<T>(NativeArray<T> nativeArray) where T : struct => nativeArray._buffer;
    }
}
