/*
 * A bare pair of a native address and a row count, with negative counts stored as zero; it checks
 * nothing and owns nothing.
 */
using System;
//thin wrapper for pinned native array

namespace Talmero.Core
{
    public struct TalmeroNativeArrayWrapper2D<T> where T : unmanaged
    {
        public nint _handle;
        public int _length;

        public TalmeroNativeArrayWrapper2D(nint handle, int length)
        {
            _handle = handle;
            _length = Math.Max(length, 0);
        }
    }
}
