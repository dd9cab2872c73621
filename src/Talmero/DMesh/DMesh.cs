/*
 * Declares a half-edge mesh class that stores vertex positions and normals, half-edge records, and
 * per-vertex and per-face half-edge tables, alongside the half-edge record struct.
 */
using Talmero.Core;

namespace Talmero.DMesh
{
    public class DMesh
    {
        TalmeroVector<VertId, Vector3d> _vertices;
        TalmeroVector<VertId, Index3<FaceId>> _faces;
        TalmeroVector<HEdgeId, HEdgeCoord> _halfEdges;
        TalmeroVector<VertId, HEdgeId> _vertPerHEdges;
        TalmeroVector<FaceId, HEdgeId> _facePerHEdges;
        TalmeroVector<VertId, Vector3d> _normals;

        TalmeroVectorRef<VertId> _vertexRef;
        TalmeroVectorRef<EdgeId> _edgeRef;
        TalmeroVectorRef<FaceId> _faceRef;

        public DMesh()
        {
        }
    }

}

namespace Talmero
{
    /// <summary>
    /// Each half-edge record stores its origin vertex, its left face, and the ids of the previous
    /// and next half-edges.
    /// </summary>
    public struct HEdgeCoord
    {
        public VertId org;
        public FaceId left;
        public HEdgeId prev;
        public HEdgeId next;
    }
}
