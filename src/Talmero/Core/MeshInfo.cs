namespace Talmero.Core
{
    /// <summary>
    /// Element counts of a mesh. Raw counts include deleted slots, valid counts do not.
    /// </summary>
    public struct MeshInfo
    {
        public int rawVertexCount;
        public int rawEdgeCount;
        public int rawFaceCount;
        public int validVertexCount;
        public int validEdgeCount;
        public int validFaceCount;
        public bool isClosed;
        public bool isCompact;
    }

    /// <summary>
    /// Vertex and face counts only. Sequential: the native engine returns it by value.
    /// </summary>
    public struct MeshSimpleInfo
    {
        public int rawVertexCount;
        public int rawFaceCount;
        public int validVertexCount;
        public int validFaceCount;
    }

    /// <summary>
    /// A ray's hit on a mesh: the distance along the ray, the point, the face and the barycentric
    /// coordinates in it, the face normal, and whether the back of the face was hit.
    /// </summary>
    public struct MeshRaycastInfo
    {
        public double distance;
        public Vector3d hit;
        public FaceId id;
        public Vector3d baryCoord;
        public Vector3d normal;
        public bool backface;
    }

    /// <summary>
    /// A point on a mesh face with its barycentric coordinates. Sequential: the native engine
    /// returns arrays of it.
    /// </summary>
    public struct MeshTrianglePoint
    {
        public FaceId id;
        public Vector3d position;
        public Vector3d bary;
    }
}
