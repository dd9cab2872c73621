/*
 * Pairs a native mesh handle with an int result, in sequential layout for interop.
 */
using System;
using System.Runtime.InteropServices;

namespace Talmero.CMesh
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CMeshWithResult
    {
        public IntPtr mesh;
        public int result;
    }
}
