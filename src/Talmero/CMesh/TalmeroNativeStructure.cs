/*
 * Wraps vectors allocated by native code in structs whose sequential layout mirrors the native
 * side, so results can be copied into managed arrays and then handed back for release.
 * TalmeroVectorArray copies one buffer and frees it through
 * CMethod.Talmero_ReleaseVectorArrayOutput. TalmeroVectorArray2D holds a native array of those and
 * disposes each entry before the outer block. NativeArrayHelper installs or clears the allocate,
 * free and copy callbacks on TalmeroNativeArrayHelper, and StringUtils converts strings to and
 * from native byte buffers.
 */
using Talmero.Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Talmero.CMesh
{
    #region Collections

    /// <summary>
    /// Field order and types must stay as they are, because the Sequential layout is what lets this
    /// struct be exchanged with native code.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TalmeroVectorArray<T> : IDisposable
    where T : unmanaged
    {
        private IntPtr _data;          // 對應 void* _data
        private int _size;             // 對應 int _size
        private int _typeSize;         // 對應 int _typeSize
        private IntPtr _vecPtr;        // 對應 void* _vecPtr
        private IntPtr _deleteFunc;    // 對應 void(*_deleteFunc)(void*)

        /// <summary>
        /// A zero data pointer counts as released, so for such a value ToArray returns null and
        /// Dispose does nothing.
        /// </summary>
        private bool Disposed => _data == IntPtr.Zero;


        public unsafe T[] ToArray()
        {
            if (Disposed)
                return null;

            // Guards against T disagreeing with the native element size; for example, a 4-byte T
            // against a buffer with _typeSize 8 throws before any copy.
            if (_typeSize != sizeof(T))
                throw new InvalidOperationException($"Type size mismatch. Expected {sizeof(T)}, but got {_typeSize}.");

            // The array is created before the zero-size check, so a live buffer with _size 0 gives
            // an empty array rather than null.
            var array = new T[_size];
            if (_size == 0)
                return array; // 長度為 0，直接返回空陣列

            // fixed pins the array so the garbage collector cannot move it while _size elements of
            // _typeSize bytes are copied in.
            fixed (T* pArray = array)
            {
                // 將 C++ 記憶體內容複製到託管陣列
                TalmeroNativeArrayHelper.Memcpy(_data, (IntPtr)pArray, _size, _typeSize);
            }
            return array;
        }

        public List<T> ToList()
        {
            var array = ToArray();
            return array == null ? null : new List<T>(array);
        }

        /// <summary>
        /// The release call receives a byte-typed copy; T appears in no field, so the layout is
        /// identical for every T. Only this instance is zeroed afterwards, so struct copies made
        /// earlier still hold the old pointers.
        /// </summary>
        public void Dispose()
        {
            if (Disposed) // 如果已經釋放，則直接返回
                return;

            // 調用 C++ 提供的釋放函數
            CMethod.Talmero_ReleaseVectorArrayOutput(new TalmeroVectorArray<byte>
            {
                _data = _data,
                _size = _size,
                _typeSize = _typeSize,
                _vecPtr = _vecPtr,
                _deleteFunc = _deleteFunc
            });

            // 清空欄位以防止二次釋放
            _data = IntPtr.Zero;
            _size = 0;
            _typeSize = 0;
            _vecPtr = IntPtr.Zero;
            _deleteFunc = IntPtr.Zero;
        }
    }

    /// <summary>
    /// Holds a native array of TalmeroVectorArray entries; disposal frees each inner array before
    /// the outer block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct TalmeroVectorArray2D<T> : IDisposable
    where T : unmanaged
    {
        private unsafe TalmeroVectorArray<T>* _data;   // 儲存多個 TalmeroVectorArray
        private int _size;                          // 陣列大小

        public unsafe T[][] ToArray()
        {
            if (_size == 0)
                return Array.Empty<T[]>(); // 長度為 0，直接返回空陣列

            var array = new T[_size][];
            for (int i = 0; i < _size; i++)
            {
                // An inner ToArray returns null for an entry with no data pointer, so elements of
                // the result can be null.
                array[i] = _data[i].ToArray();
            }
            return array;
        }

        public unsafe void Dispose()
        {
            if (_size == 0 || _data == null) // 如果已經釋放，則直接返回
                return;

            for (int i = 0; i < _size; i++)
            {
                // Indexing through the pointer disposes each entry in place, so the native element
                // itself is zeroed before the outer block is destroyed.
                _data[i].Dispose();         // 先對每個陣列delete
            }
            CMethod.Talmero_ArrayDestroy((IntPtr)_data);
            _data = null;
            _size = 0;
        }
    }
    #endregion

    public static class NativeArrayHelper
    {
        /// <summary>
        /// The deallocate and memcpy callbacks are lambdas that wrap Talmero_ArrayDestroy and
        /// Talmero_MemCpy; allocate is passed as a method group.
        /// </summary>
        public static void SetNativeFunction()
        {
            TalmeroNativeArrayHelper.SetAllocateFunction(CMethod.Talmero_ArrayAllocate);
            TalmeroNativeArrayHelper.SetDeallocateFunction((ptr) => CMethod.Talmero_ArrayDestroy(ptr));
            TalmeroNativeArrayHelper.SetMemcpyFunction((src, dst, count, elemSize) => CMethod.Talmero_MemCpy(src, dst, count, elemSize));
        }

        public static void ResetNativeFunction()
        {
            TalmeroNativeArrayHelper.SetAllocateFunction(null);
            TalmeroNativeArrayHelper.SetDeallocateFunction(null);
            TalmeroNativeArrayHelper.SetMemcpyFunction(null);
        }
    }

    #region Other structures
    public struct CBaseSetting
    {
        public Plane3d plane;            // 平面資訊
        public double offsetDist;        // 偏移距離
        public double smoothFactor;      // 平滑因子
        public int smoothIter;           // 平滑迭代次數
        public double smoothDist;        // 平滑距離
    }

    /// <summary>
    /// Values are explicit, so reordering the members keeps their numbers.
    /// </summary>
    public enum CBrushMode
    {
        Unknown = 0,
        Smooth = 1,
        DrawUp = 2,
        DrawDown = 3,
        DrawUpLimit = 4,
        DrawDownLimit = 5,
    }


    internal class StringUtils
    {
        public static byte[] StringToUTF8Bytes(string str)
        {
            if (str == null)
                return null;

            // The terminator is appended before encoding, so "ab" yields three bytes: 0x61, 0x62,
            // 0x00.
            return System.Text.Encoding.UTF8.GetBytes(str + "\0");
        }

        public static string TalmeroStringToString(CString str)
        {
            // A length of 0 returns an empty string without reading str.str.
            if (str.length == 0) return "";

            var buffer = new byte[str.length];
            Marshal.Copy(str.str, buffer, 0, str.length);

            // Exactly str.length bytes are read, then cut at the first zero byte; for example,
            // length 5 holding 'h', 'i', 0, … gives "hi".
            int terminatorIndex = Array.IndexOf(buffer, (byte)0);
            int actualLength = terminatorIndex >= 0 ? terminatorIndex : buffer.Length;

            // encoding 0 decodes with Encoding.Default, 1 with UTF-8, and any other value throws
            // NotSupportedException.
            if (str.encoding == 0) // default encoding
            {
                return System.Text.Encoding.Default.GetString(buffer, 0, actualLength);
            }
            else if (str.encoding == 1) // UTF-8
            {
                return System.Text.Encoding.UTF8.GetString(buffer, 0, actualLength);
            }
            else
            {
                throw new NotSupportedException($"Encoding {str.encoding} is not supported.");
            }
        }
    }
    #endregion
}
