/*
 * Carries a float progress and a CString message, laid out sequentially for interop.
 */
using System.Runtime.InteropServices;

namespace Talmero.CMesh
{
    [StructLayout(LayoutKind.Sequential)]
    public struct CMessageCallback
    {
        public float progress;
        public CString message;
    }
}
