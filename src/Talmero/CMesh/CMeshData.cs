/*
 * Defines plain value structs that mirror native CMesh data for marshaling: results of local edit
 * operations with a success flag and the ids involved, mesh statistics, and vertex and face
 * buffers for extracting or building meshes. Each relies on default sequential layout, so field
 * order and types must match the native definitions.
 */
using System.Runtime.InteropServices;

using Talmero.Core;

namespace Talmero.CMesh
{
    public struct CCollapseEdgeInfo
    {
        /// <summary>
        /// Marshaled as one byte; without I1 the default bool marshaling uses a 4-byte value and
        /// every following field would be read at the wrong offset.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool success;
        public EdgeId collapseE;
        public VertId keepV, removeV;
        public FaceId removeT1, removeT2;
        public EdgeId removeE1, removeE2, keepE1, keepE2;
    }

    public struct CDivideFaceInfo
    {
        /// <summary>
        /// Same one-byte bool marshaling as in CCollapseEdgeInfo, for the same layout reason.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool success;
        public VertId newV;
        public FaceId oldT, newT1, newT2;
        public EdgeId newE1, newE2, newE3;
    }

    public struct CFlipEdgeInfo
    {
        /// <summary>
        /// Same one-byte bool marshaling as the other edit-result structs.
        /// </summary>
        [MarshalAs(UnmanagedType.I1)]
        public bool success;
        public EdgeId eid;
        public VertId v1, v2, ov1, ov2;
        public FaceId t1, t2;
    }

    public struct CMeshAppendResult
    {
        public TalmeroNativeArray<VertId> vertMap;
        public TalmeroNativeArray<FaceId> faceMap;
    };

    public struct CMeshInfo
    {
        public int rawVertexCount;
        public int rawEdgeCount;
        public int rawFaceCount;
        public int validVertexCount;
        public int validEdgeCount;
        public int validFaceCount;
        /// <summary>
        /// isClosed and isCompact are ints, not bools, so each takes four bytes in the layout.
        /// </summary>
        public int isClosed;
        public int isCompact;
    }

    public struct CMeshExtractionDataType
    {
        public TalmeroNativeArray<Vector3d> vertices;
        public TalmeroNativeArray<Vector3i> faces;
    };

    /// <summary>
    /// The eight generation variants differ only in element types: types 1 to 4 hold vertices as
    /// 3-component vectors (double or float), types 5 to 8 as flat scalar arrays; odd-numbered
    /// types hold faces as Vector3i, even-numbered ones as flat int arrays.
    /// </summary>
    public struct CMeshGenerationDataType1
    {
        public TalmeroNativeArrayWrapper<Vector3d> vertices;
        public TalmeroNativeArrayWrapper<Vector3i> faces;
    };

    public struct CMeshGenerationDataType2
    {
        public TalmeroNativeArrayWrapper<Vector3d> vertices;
        public TalmeroNativeArrayWrapper<int> faces;
    };

    public struct CMeshGenerationDataType3
    {
        public TalmeroNativeArrayWrapper<Vector3f> vertices;
        public TalmeroNativeArrayWrapper<Vector3i> faces;
    };

    public struct CMeshGenerationDataType4
    {
        public TalmeroNativeArrayWrapper<Vector3f> vertices;
        public TalmeroNativeArrayWrapper<int> faces;
    };

    public struct CMeshGenerationDataType5
    {
        public TalmeroNativeArrayWrapper<double> vertices;
        public TalmeroNativeArrayWrapper<Vector3i> faces;
    };

    public struct CMeshGenerationDataType6
    {
        public TalmeroNativeArrayWrapper<double> vertices;
        public TalmeroNativeArrayWrapper<int> faces;
    };

    public struct CMeshGenerationDataType7
    {
        public TalmeroNativeArrayWrapper<float> vertices;
        public TalmeroNativeArrayWrapper<Vector3i> faces;
    };

    public struct CMeshGenerationDataType8
    {
        public TalmeroNativeArrayWrapper<float> vertices;
        public TalmeroNativeArrayWrapper<int> faces;
    };
}
