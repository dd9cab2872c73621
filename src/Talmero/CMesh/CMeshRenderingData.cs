using System.Runtime.InteropServices;

using Talmero.Core;

namespace Talmero.CMesh
{
    /// <summary>
    /// Passed by value to the native fill call, so the field order and sequential layout must match
    /// the native struct exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CMeshRenderingData
    {
        /// <summary>
        /// Do not reorder these fields; the native side reads them by position.
        /// </summary>
        public TalmeroNativeArrayWrapper<Vector3f> vertices; // 必须按照这个顺序写
        public TalmeroNativeArrayWrapper<Vector3f> normals;
        public TalmeroNativeArrayWrapper<Vector3i> faces;

        /// <summary>
        /// Both face maps are zero based and map in opposite directions between mesh faces and
        /// render faces.
        /// </summary>
        public TalmeroNativeArrayWrapper<int> fMapMtoR; // zero based array (faceIndex -> renderIndex)
        public TalmeroNativeArrayWrapper<int> fMapRtoM; // zero based array (renderIndex -> MeshFaceIndex)
    };
}
